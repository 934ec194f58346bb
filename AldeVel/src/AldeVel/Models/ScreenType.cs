/*
 * Stores a screen type's name, type code and maximum layer count.
 */
using System;

namespace AldeVel.Models
{
    public class ScreenType : Base.Entity
    {
        public String Name { get; set; }
        public int MaxLayerCount { get; set; }

        public String TypeCode { get; set; }
        public ScreenType()
        {

        }
    }
}
