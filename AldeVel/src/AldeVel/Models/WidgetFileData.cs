/*
 * Holds a widget file's name, its content as a string, and the working folder it belongs to.
 */
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class WidgetFileData : Base.Entity
    {
        public string fileName { get; set; }
        public string fileContent { get; set; }
        public string workingFolder { get; set; }

        public WidgetFileData()
        {
        }
    }
}
