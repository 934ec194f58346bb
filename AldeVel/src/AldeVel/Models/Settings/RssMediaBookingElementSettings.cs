/*
 * Provides the RSS booking element options as typed views over text in the inherited Settings bag:
 * entry count, per-entry duration, font size, colours, animation mode and refresh interval. The
 * numeric getters use Int32.Parse and throw on non-numeric stored text. RefreshInterval instead
 * catches failures and returns thirty minutes.
 */
using System;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace AldeVel.Models.Settings
{
    public class RssMediaBookingElementSettings : MediaBookingElementSettings
    {
        [IgnoreDataMember]
        [JsonIgnore]
        public int NumEntries
        {
            // An unset value reads as 5 entries. A stored value such as "5.0" is not an integer
            // and makes Int32.Parse throw.
            get { return Int32.Parse(Settings.GetValue("NumEntries", "", "5", "string")); }
            set { Settings.SetValue("NumEntries", value.ToString()); }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public int EntryDuration
        {
            get { return Int32.Parse(Settings.GetValue("EntryDuration", "", "5", "string")); }
            set { Settings.SetValue("EntryDuration", value.ToString()); }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public int FontSize
        {
            get { return Int32.Parse(Settings.GetValue("FontSize", "", "40", "string")); }
            set { Settings.SetValue("FontSize", value.ToString()); }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public string HeaderColor
        {
            // Returned as stored, with no check of its format; an unset value gives "FFFFFF".
            get { return Settings.GetValue("HeaderColor", "", "FFFFFF", "string"); }
            set { Settings.SetValue("HeaderColor", value); }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public string BackgroundColor
        {
            get { return Settings.GetValue("BackgroundColor", "", "000000", "string"); }
            set { Settings.SetValue("BackgroundColor", value.ToString()); }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public int AnimationMode
        {
            get { return Int32.Parse(Settings.GetValue("AnimationMode", "", "0", "string")); }
            set { Settings.SetValue("AnimationMode", value.ToString()); }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public TimeSpan RefreshInterval
        {
            get
            {
                try
                {
                    // Falls back to thirty minutes both when the value is unset and when the
                    // stored text is not a valid TimeSpan.
                    return TimeSpan.Parse(Settings.GetValue("RefreshInterval", "", new TimeSpan(0, 30, 0).ToString(), "timespan"));
                }
                catch (Exception)
                {
                    return new TimeSpan(0, 30, 0);
                }
            }
            set { Settings.SetValue("RefreshInterval", value.ToString(), "", "timespan"); }
        }
    }
}
