/*
 * Stores a widget file's name, size and type.
 */
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class WidgetFile : Base.Entity
    {
        public string name { get; set; }
        public long size { get; set; }
        public string type { get; set; }
        public WidgetFile()
        {
        }
    }
}
