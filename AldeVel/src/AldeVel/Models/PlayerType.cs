/*
 * Stores a player type's name, module, type code and license type as plain strings.
 */
using System;

namespace AldeVel.Models
{
    public class PlayerType : Base.Entity
    {
        public String Name { get; set; }
        public String Module { get; set; }
        public String TypeCode { get; set; }
        public String LicenseType { get; set; }
        public PlayerType()
        {

        }
    }
}
