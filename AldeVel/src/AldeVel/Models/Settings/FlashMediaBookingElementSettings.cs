/*
 * Adds refresh and playback settings for flash booking elements, read from and written as text in
 * the inherited Settings bag. Both getters catch parse failures and return their defaults, thirty
 * minutes and Auto, so bad stored text never throws out of them.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace AldeVel.Models.Settings
{
    public class FlashMediaBookingElementSettings : MediaBookingElementSettings
    {
        [IgnoreDataMember]
        [JsonIgnore]
        public TimeSpan RefreshInterval
        {
            get
            {
                try
                {
                    // TimeSpan.ToString gives "00:30:00" for the default, which is the same format
                    // the setter writes.
                    return TimeSpan.Parse(Settings.GetValue("RefreshInterval", "", new TimeSpan(0, 30, 0).ToString(), "timespan"));
                }
                catch (Exception)
                {
                    return new TimeSpan(0, 30, 0);
                }
            }
            set { Settings.SetValue("RefreshInterval", value.ToString(), "", "timespan"); }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public PlaybackModes PlaybackMode
        {
            get
            {
                try
                {
                    var val = 0;
                    var storedValue = Settings.GetValue("PlaybackMode", "", PlaybackModes.Auto.ToString(), "playbackmode");
                    // Numeric text such as "2" is cast straight to the enum. Anything else is
                    // parsed as a member name, which is the form the setter stores.
                    if (!int.TryParse(storedValue, out val))
                    {
                        val = (int)Enum.Parse(typeof(PlaybackModes), storedValue);
                    }
                    return (PlaybackModes)val;
                }
                catch
                {
                    return PlaybackModes.Auto;
                }
            }
            set { Settings.SetValue("PlaybackMode", value.ToString(), "", "playbackmode"); }
        }
    }
}
