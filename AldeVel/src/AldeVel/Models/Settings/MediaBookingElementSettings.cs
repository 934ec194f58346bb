/*
 * Base class for the media booking element settings. The constructor creates a fresh Settings bag
 * and then applies defaults. The FullScreen switch reads as false when it is missing or cannot be
 * parsed.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace AldeVel.Models.Settings
{
    public class MediaBookingElementSettings : TypedSettings
    {
        public MediaBookingElementSettings()
        {
            // Must come before SetAllDefault, which works on Settings.
            Settings = new BaseSettings();

            SetAllDefault();
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public bool FullScreen
        {
            get
            {
                try
                {
                    return bool.Parse(Settings.GetValue("FullScreen", "", false.ToString(), "bool"));
                }
                catch (Exception)
                {
                    return false;
                }
            }
            set { Settings.SetValue("FullScreen", value.ToString(), "", "bool"); }
        }
    }
}
