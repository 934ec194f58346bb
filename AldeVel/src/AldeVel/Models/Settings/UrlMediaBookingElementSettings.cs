/*
 * Exposes the options for a URL booking element as typed views over text in the inherited Settings
 * bag. These cover page sampling size, time zone, login form details, CSS selectors, refresh and
 * playback, snapshot timing and program, the clip rectangle, request headers, cookies and browser
 * switches. Most getters pass the stored text through or parse it, and several catch parse
 * failures and return a fixed fallback. The username and password selector getters also read
 * separate id keys when their own key is empty.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace AldeVel.Models.Settings
{
    public class UrlMediaBookingElementSettings : MediaBookingElementSettings
    {
        /// <summary>
        /// A plain construction call resolves to this overload rather than the optional-parameter
        /// one, because C# prefers the candidate that needs no default arguments filled in.
        /// </summary>
        public UrlMediaBookingElementSettings()
            : base()
        {

        }

        /// <summary>
        /// The base constructor runs first and fills a default Settings bag. A non-null settings
        /// string then replaces that bag with one built from the string.
        /// </summary>
        public UrlMediaBookingElementSettings(String settings = null)
            : base()
        {
            if (settings != null)
            {
                Settings = new BaseSettings(settings);
            }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public int SampleWidth
        {
            get
            {
                var val = 1920;
                int.TryParse(Settings.GetValue("SampleWidth", "", "0", "int"), out val);
                return val;
            }
            set { Settings.SetValue("SampleWidth", value.ToString()); }
        }
        [IgnoreDataMember]
        [JsonIgnore]
        public int SampleHeight
        {
            get
            {
                var val = 1080;
                int.TryParse(Settings.GetValue("SampleHeight", "", "0", "int"), out val);
                return val;
            }
            set { Settings.SetValue("SampleHeight", value.ToString()); }
        }
        [IgnoreDataMember]
        [JsonIgnore]
        public String TimeZone
        {
            // An unset value reads as the IANA zone name "Europe/Stockholm"; the value is returned
            // as text without validation.
            get { return Settings.GetValue("TimeZone", "", "Europe/Stockholm", "timezone"); }
            set { Settings.SetValue("TimeZone", value.ToString()); }
        }
        [IgnoreDataMember]
        [JsonIgnore]
        public String LoginPage
        {
            get { return Settings.GetValue("LoginPage", "", "", "string"); }
            set { Settings.SetValue("LoginPage", value.ToString()); }
        }
        [IgnoreDataMember]
        [JsonIgnore]
        public String CustomInputCssSelector
        {
            // Both custom input values are plain strings, empty by default, which the getters
            // return unchanged.
            get { return Settings.GetValue("CustomInputCssSelector", "", "", "string"); }
            set { Settings.SetValue("CustomInputCssSelector", value.ToString()); }
        }
        [IgnoreDataMember]
        [JsonIgnore]
        public String CustomInputCssValue
        {
            get { return Settings.GetValue("CustomInputCssValue", "", "", "string"); }
            set { Settings.SetValue("CustomInputCssValue", value.ToString()); }
        }
        [IgnoreDataMember]
        [JsonIgnore]
        public String Username
        {
            get { return Settings.GetValue("Username", "", "", "string"); }
            set { Settings.SetValue("Username", value.ToString()); }
        }
        [IgnoreDataMember]
        [JsonIgnore]
        public String Password
        {
            get { return Settings.GetValue("Password", "", "", "password"); }
            set { Settings.SetValue("Password", value.ToString()); }
        }
        [IgnoreDataMember]
        [JsonIgnore]
        public String UsernameElementCssSelector 
        { 
            get
            {
                // Prefers the selector key. When it is empty, a value under UsernameElementId is
                // turned into an id selector, so "user" becomes "#user". With neither key set, the
                // result is empty.
                var val = Settings.GetValue("UsernameElementCssSelector", "", "", "string");
                if(string.IsNullOrEmpty(val))
                {
                    var old = Settings.GetValue("UsernameElementId", "", "", "string", true);
                    if (!string.IsNullOrEmpty(old))
                    {
                        val = "#" + old;
                    }
                }
                return val;
            }
            // Writes only the selector key. A value under UsernameElementId is left in place and
            // is ignored while this key is non-empty.
            set { Settings.SetValue("UsernameElementCssSelector", value.ToString()); } 
        }
        [IgnoreDataMember]
        [JsonIgnore]
        public String PasswordElementCssSelector 
        {
            get
            {
                // Uses the same fallback as the username selector, reading PasswordElementId; for
                // example, "pw" gives "#pw".
                var val = Settings.GetValue("PasswordElementCssSelector", "", "", "string");
                if (string.IsNullOrEmpty(val))
                {
                    var old = Settings.GetValue("PasswordElementId", "", "", "string", true);
                    if (!string.IsNullOrEmpty(old))
                    {
                        val = "#" + old;
                    }
                }
                return val;
            }
            set { Settings.SetValue("PasswordElementCssSelector", value.ToString()); } 
        }
        [IgnoreDataMember]
        [JsonIgnore]
        public String ButtonElementCssSelector { get { return Settings.GetValue("ButtonElementCssSelector", "", "", "string"); } set { Settings.SetValue("ButtonElementCssSelector", value.ToString()); } }
        [IgnoreDataMember]
        [JsonIgnore]
        public TimeSpan RefreshInterval
        {
            get
            {
                try
                {
                    // Unset or unparseable text yields thirty minutes, written as "00:30:00".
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
        public String CustomScript { get { return Settings.GetValue("CustomScript", "", "", "string"); } set { Settings.SetValue("CustomScript", value.ToString()); } }
        [IgnoreDataMember]
        [JsonIgnore]
        public PlaybackModes PlaybackMode
        {
            get
            {
                try
                {
                    var val = 0;
                    // The default here is the numeric text "1", which is cast directly to the
                    // enum. A stored name, as the setter writes, goes through Enum.Parse instead.
                    // Any failure returns Live.
                    var storedValue = Settings.GetValue("PlaybackMode", "", "1", "playbackmode");
                    if (!int.TryParse(storedValue, out val))
                    {
                        val = (int)Enum.Parse(typeof(PlaybackModes), storedValue);
                    }
                    return (PlaybackModes)val;
                }
                catch
                {
                    return PlaybackModes.Live;
                }
            }
            set { Settings.SetValue("PlaybackMode", value.ToString(), "", "playbackmode"); }
        }
        [IgnoreDataMember]
        [JsonIgnore]
        public TimeSpan? SnapshotDelay
        {
            get
            {
                try
                {
                    // Empty text means no delay and returns null. Text that TimeSpan.Parse rejects
                    // returns ten minutes rather than null; for example, "abc" gives 00:10:00.
                    var val = Settings.GetValue("SnapshotDelay", "", "", "timespan");
                    if (!string.IsNullOrEmpty(val))
                    {
                        return TimeSpan.Parse(val);
                    }
                    return null;
                }
                catch (Exception)
                {
                    return new TimeSpan(0, 10, 0);
                }
            }
            set 
            {
                if(!value.HasValue)
                {
                    Settings.SetValue("SnapshotDelay", "", "", "timespan");
                }
                // For a null value, Nullable.ToString gives an empty string. The stored text
                // therefore becomes empty, and the getter reads null again.
                Settings.SetValue("SnapshotDelay", value.ToString(), "", "timespan"); 
            }
        }
        [IgnoreDataMember]
        [JsonIgnore]
        public String SnapshotProgram
        {
            // Returned as stored, and empty when unset.
            get { return Settings.GetValue("SnapshotProgram", "", "", "snapshotProgram"); }
            set { Settings.SetValue("SnapshotProgram", value.ToString()); }
        }
        [IgnoreDataMember]
        [JsonIgnore]
        public String ClipRectX { get { return Settings.GetValue("ClipRectX", "", "", "int"); } set { Settings.SetValue("ClipRectX", value.ToString()); } }
        [IgnoreDataMember]
        [JsonIgnore]
        public String ClipRectY { get { return Settings.GetValue("ClipRectY", "", "", "int"); } set { Settings.SetValue("ClipRectY", value.ToString()); } }
        [IgnoreDataMember]
        [JsonIgnore]
        public String ClipRectWidth { get { return Settings.GetValue("ClipRectWidth", "", "", "int"); } set { Settings.SetValue("ClipRectWidth", value.ToString()); } }
        [IgnoreDataMember]
        [JsonIgnore]
        public String ClipRectHeight { get { return Settings.GetValue("ClipRectHeight", "", "", "int"); } set { Settings.SetValue("ClipRectHeight", value.ToString()); } }
        [IgnoreDataMember]
        [JsonIgnore]
        public String RequestHeaders
        {
            // An unset value reads as the JSON empty array "[]"; the text is passed through
            // without parsing.
            get { return Settings.GetValue("RequestHeaders", "", "[]", "requestHeaders"); }
            set { Settings.SetValue("RequestHeaders", value.ToString()); }
        }
        [IgnoreDataMember]
        [JsonIgnore]
        public String Cookies
        {
            // Uses the same "[]" default as RequestHeaders and is returned unparsed.
            get { return Settings.GetValue("Cookies", "", "[]", "cookies"); }
            set { Settings.SetValue("Cookies", value.ToString()); }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public Boolean Incognito
        {
            // Boolean.Parse throws on any text other than true or false; an unset value reads as
            // false.
            get { return Boolean.Parse(Settings.GetValue("Incognito", "", "false", "bool")); }
            set { Settings.SetValue("Incognito", value.ToString()); }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public Boolean NoReload
        {
            // Uses the same parsing as Incognito and reads as false when unset.
            get { return Boolean.Parse(Settings.GetValue("NoReload", "", "false", "bool")); }
            set { Settings.SetValue("NoReload", value.ToString()); }
        }
    }
}
