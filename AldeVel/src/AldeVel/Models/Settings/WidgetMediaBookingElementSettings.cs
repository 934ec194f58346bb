/*
 * Holds widget booking element options as typed views over text in the inherited Settings bag:
 * snapshot time, slide duration and count, refresh interval, playback mode and a reload switch.
 * Only RefreshInterval and PlaybackMode catch parse failures; the other getters throw on text they
 * cannot parse.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace AldeVel.Models.Settings
{
    public class WidgetMediaBookingElementSettings : MediaBookingElementSettings
    {
        [IgnoreDataMember]
        [JsonIgnore]
        public TimeSpan SnapshotTime { get { return TimeSpan.Parse(Settings.GetValue("SnapshotTime", "", new TimeSpan(0, 0, 0).ToString(), "string")); } set { Settings.SetValue("SnapshotTime", value.ToString()); } }

        [IgnoreDataMember]
        [JsonIgnore]
        public TimeSpan SlideDuration {
            get {
                var durationString = Settings.GetValue("SlideDuration", "", new TimeSpan(0, 0, 10).ToString(), "string");

                // Text containing a colon is read as a TimeSpan, like the "00:00:10" default or
                // what the setter writes. Bare digits are taken as milliseconds, so "2500" gives
                // 2.5 seconds.
                if(durationString.Contains(":"))
                {
                    return TimeSpan.Parse(durationString);
                }
                else
                return new TimeSpan(0, 0, 0, 0, int.Parse(durationString));
            }
            set { Settings.SetValue("SlideDuration", value.ToString()); } 
        }
        [IgnoreDataMember]
        [JsonIgnore]
        public int SlideCount { get { return int.Parse(Settings.GetValue("SlideCount", "", "1", "string")); } set { Settings.SetValue("SlideCount", value.ToString()); } }
        [IgnoreDataMember]
        [JsonIgnore]
        public TimeSpan RefreshInterval
        {
            get
            {
                try
                {
                    // Defaults to one hour here, both when the value is unset and when parsing
                    // fails.
                    return TimeSpan.Parse(Settings.GetValue("RefreshInterval", "", new TimeSpan(1, 0, 0).ToString(), "timespan"));
                }
                catch (Exception)
                {
                    return new TimeSpan(1, 0, 0);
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
                    var storedValue = Settings.GetValue("PlaybackMode", "", PlaybackModes.Auto.ToString(), "playbackmode");
                    var val = 0;
                    // Numeric text is cast to the enum directly. A name is parsed with Enum.Parse,
                    // and any failure gives Auto.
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
        [IgnoreDataMember]
        [JsonIgnore]
        public bool ReloadOnChange { get { return bool.Parse(Settings.GetValue("ReloadOnChange", "", "false", "bool")); } set { Settings.SetValue("ReloadOnChange", value.ToString()); } }
    }
}
