/*
 * Holds theme text for the screen layout: header and footer text for the registration screen, plus
 * CSS to apply. Each is stored as a string in Settings and reads as empty when unset. The
 * constructor creates Settings before calling SetAllDefault, which dereferences it.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace AldeVel.Models.Settings
{
    public class ScreenLayoutThemeSettings : TypedSettings
    {
        public ScreenLayoutThemeSettings()
        {
            Settings = new BaseSettings();
            SetAllDefault();
        }
        /// <summary>
        /// Sets the header text of the registration screen.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public String RegScreenHeaderText
        {
            get { return Settings.GetValue("RegScreenHeaderText", "", "", "string"); }
            set { Settings.SetValue("RegScreenHeaderText", value, "", "string"); }
        }
        /// <summary>
        /// Sets the footer text of the registration screen.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public String RegScreenFooterText
        {
            get { return Settings.GetValue("RegScreenFooterText", "", "", "string"); }
            set { Settings.SetValue("RegScreenFooterText", value, "", "string"); }
        }
        [IgnoreDataMember]
        [JsonIgnore]
        public String AppliedCss
        {
            // Returned as stored; nothing here checks that it is valid CSS.
            get { return Settings.GetValue("AppliedCss", "", "", "string"); }
            set { Settings.SetValue("AppliedCss", value, "", "string"); }
        }

    }
}
