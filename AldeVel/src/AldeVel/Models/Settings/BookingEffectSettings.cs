/*
 * Typed settings for rendering a booking effect: output width, height, frame rate, orientation,
 * effect kind and bitrate. All of them are kept as strings in a BaseSettings bag that the
 * constructor creates. Each getter parses its string and falls back to a default: 1280 by 720 at
 * 30 fps, not portrait, effect None and bitrate "800kb". The typed properties are hidden from
 * serializers, so only the underlying bag persists.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace AldeVel.Models.Settings
{
    public class BookingEffectSettings : TypedSettings
    {
        public BookingEffectSettings()
        {
            // The bag is created first because every property below reads and writes through it.
            Settings = new BaseSettings();
            SetAllDefault();
        }
        
        [IgnoreDataMember]
        [JsonIgnore]
        public int Width
        {
            get
            {
                const int defaultValue = 1280;
                int retVal;

                // The stored text is passed to TryParse, which leaves 0 when the text does not
                // parse as an integer.
                int.TryParse(Settings.GetValue("Width", "", defaultValue.ToString()), out retVal);

                // Zero or negative results fall back to the default, so either a stored "-5" or an
                // unparsable value reads as 1280. The Height and Fps getters follow the same
                // pattern.
                if (retVal <= 0)
                {
                    retVal = defaultValue;
                }
                return retVal;
            }
            set { Settings.SetValue("Width", value.ToString()); }
        }

        // 720p
        [IgnoreDataMember]
        [JsonIgnore]
        public int Height
        {
            get
            {
                const int defaultValue = 720;
                int retVal;

                int.TryParse(Settings.GetValue("Height", "", defaultValue.ToString()), out retVal);

                if (retVal <= 0)
                {
                    retVal = defaultValue;
                }
                return retVal;
            }
            set { Settings.SetValue("Height", value.ToString()); }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public int Fps
        {
            get
            {
                const int defaultValue = 30;
                int retVal;

                int.TryParse(Settings.GetValue("Fps", "", defaultValue.ToString()), out retVal);

                if (retVal <= 0)
                {
                    retVal = defaultValue;
                }
                return retVal;
            }
            set { Settings.SetValue("Fps", value.ToString()); }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public bool IsPortrait
        {
            // Unlike the numeric getters, this has no fallback, so bool.Parse throws when the
            // stored text is not "True" or "False".
            get { return bool.Parse(Settings.GetValue("IsPortrait", "", false.ToString())); }
            set { Settings.SetValue("IsPortrait", value.ToString()); }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public BookingEffects BookingEffect
        {
            get
            {
                try
                {
                    // Enum.Parse accepts either a member name, such as the default "None", or a
                    // numeric string, which is what the setter writes.
                    var result = Enum.Parse(typeof(BookingEffects), Settings.GetValue("BookingEffect", "", BookingEffects.None.ToString()));
                    return (BookingEffects)result;
                }
                catch
                {
                    // Any value that cannot be parsed yields None rather than an exception.
                    return BookingEffects.None;
                }
                
            } 
            set { Settings.SetValue("BookingEffect", ((int)value) + ""); }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public string Bitrate
        {
            // The bitrate is returned as raw text with no parsing or validation.
            get { return Settings.GetValue("Bitrate", "", "800kb"); }
            set { Settings.SetValue("Bitrate", value); }
        }
    }
}
