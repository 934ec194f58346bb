using BoundedContext.Kernel.Models.Settings.Base;
using Newtonsoft.Json;
using Valvavel.Shared.Models.Server.Settings.Base;
using System;

namespace Valvavel.Shared.Models.Server.Settings.Media
{
    /// <summary>
    /// Settings for valvavel outputs like channels, layers, screens, bookings, mediaelements, etc... - Only mediaelement 
    /// </summary>
    public class MediaBookingElementSettings : ValvavelTypedSettings
    {
        /// <summary>
        /// Full screen, either true or false, fit screen
        /// </summary>
        [JsonIgnore]
        public bool FullScreen
        {
            // Any exception during parsing, including a missing Settings, is caught and gives
            // false.
            get
            {
                bool res = false;
                try
                {
                    // The default passed in is "False", so a missing setting is stored as false.
                    res = bool.Parse(Settings.GetValue("FullScreen", "", res.ToString(), "bool"));
                }
                catch (Exception)
                {
                    res = false;
                }

                return res;
            }
            set => Settings.SetValue("FullScreen", value.ToString(), "", "bool");
        }

        /// <summary>
        /// Starts with an empty dictionary so the typed properties can be used straight away.
        /// </summary>
        public MediaBookingElementSettings()
        {
            // Replacing Settings later drops every value set up to that point.
            Settings = new BaseValvavelSettings(null);
        }
    }
}
