/*
 * Describes one named setting value with its category, type text and flags. The parameterless
 * constructor defaults Type to "string" and clears the flags. The full constructor stores its
 * isInherited argument in IsForce. Neither constructor sets StopSync, so it stays false.
 */
using System;

namespace AldeVel.Models.Settings
{
    public class SmartSettings
    {
        public SmartSettings()
        {
            IsForce = false;
            IsLocked = false;
            Type = "string";
        }
        public SmartSettings(String Name, String Value, String Category, String Type, Boolean isInherited, Boolean isLocked, Boolean isOverridden = false)
        {
            this.Name = Name;
            this.Value = Value;
            this.Category = Category;
            this.Type = Type;
            this.IsForce = isInherited;
            this.IsLocked = isLocked;
            // Defaults to false when the caller omits it.
            this.IsOverridden = isOverridden;
        }

        public String Name { get; set; }
        public String Value { get; set; }
        public String Category { get; set; }
        public String Type { get; set; }
        public Boolean IsForce { get; set; }
        public Boolean IsLocked { get; set; }
        public Boolean StopSync { get; set; }
        public Boolean IsOverridden { get; set; }
    }
}
