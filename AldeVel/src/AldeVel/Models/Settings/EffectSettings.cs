/*
 * Defines the settings objects for booking effects. Each constructor sets BookingEffect after the
 * base constructor has run, so the most derived class decides the value. Pan and its zoom variants
 * inherit from the fade settings, so they also carry FadeLoop and TransitionTime, stored as text
 * in Settings.
 */
using System;
using System.Runtime.Serialization;
using AldeVel.Attributes;
using AldeVel.Models.Base;
using Newtonsoft.Json;

namespace AldeVel.Models.Settings
{
    [DataContract]
    public class FadeEffectSettings : BookingEffectSettings
    {
        public FadeEffectSettings() : base() { BookingEffect = BookingEffects.Fade; }

        [IgnoreDataMember]
        [JsonIgnore]
        public bool FadeLoop
        {
            // Missing values read as "True". Boolean.Parse throws on any text other than true or
            // false, in any letter case.
            get { return Boolean.Parse(Settings.GetValue("FadeLoop", "", "True", "string")); }
            set { Settings.SetValue("FadeLoop", value.ToString()); }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public float TransitionTime
        {
            get
            {
                var durInSecs = 0.6f;
                // Commas become dots, so "1,5" parses as 1.5 under the invariant culture.
                var storedTime = Settings.GetValue("TransitionTime", "", "0.6", "string").Replace(",", ".");
                float.TryParse(storedTime, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out durInSecs);

                // A failed parse leaves 0, which is raised to 0.1f like any value up to 0.1; for
                // example, "0.05" returns 0.1.
                if (durInSecs <= 0.1) durInSecs = 0.1f;
                return durInSecs;
            }
            set { Settings.SetValue("TransitionTime", value.ToString()); }
        }
    }

    public class NoEffectSettings : BookingEffectSettings
    {
        public NoEffectSettings() : base() { BookingEffect = BookingEffects.None; }
    }

    public class PanEffectSettings : FadeEffectSettings
    {
        public PanEffectSettings() : base() { BookingEffect = BookingEffects.Pan; }
    }

    public class PanZoomInEffectSettings : PanEffectSettings
    {
        public PanZoomInEffectSettings() : base() { BookingEffect = BookingEffects.PanZoomIn; }
    }

    public class PanZoomOutEffectSettings : PanEffectSettings
    {
        public PanZoomOutEffectSettings() : base() { BookingEffect = BookingEffects.PanZoomOut; }
    }
}
