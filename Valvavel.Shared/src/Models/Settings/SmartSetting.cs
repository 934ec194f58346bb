using System;

namespace Valvavel.Shared.Models.Settings
{
    /// <summary>
    /// Calculation settings for resources and systems
    /// </summary>
    public sealed class SmartSetting
    {
        /// <summary>
        /// isInherited is stored in IsForce; StopSync always starts false.
        /// </summary>
        public SmartSetting(string name, string value, string category, string type, bool isInherited, bool isLocked)
        {
            Name = name;
            Value = value;
            Category = category;
            Type = type;
            IsForce = isInherited;
            IsLocked = isLocked;
        }

        /// <summary>
        /// Needed so Json.NET can create instances during deserialization.
        /// </summary>
        public SmartSetting()
        {

        }

        /// <summary>
        /// Name for settings
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Value of the setting can be empty
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Categorize this settings value
        /// Such as 'Display Settings', 'Integrations', and so on.
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Type of setting
        /// String by default
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Even if the setting exists in the child, override it from upstream
        /// </summary>
        public bool IsForce { get; set; }

        /// <summary>
        /// If we can't edit settings anywhere else
        /// Read only in other words
        /// </summary>
        public bool IsLocked { get; set; }

        /// <summary>
        /// Even if it's force, if stop sync True - Do not perform inheritance
        /// </summary>
        public bool StopSync { get; set; }
    }
}
