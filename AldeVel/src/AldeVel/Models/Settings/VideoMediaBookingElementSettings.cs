/*
 * Adds a Mute switch to the media booking element settings, stored as "True" or "False" and read
 * as false when unset.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace AldeVel.Models.Settings
{
    public class VideoMediaBookingElementSettings : MediaBookingElementSettings
    {
        [IgnoreDataMember]
        [JsonIgnore]
        public bool Mute
        {
            get { return bool.Parse(Settings.GetValue("Mute", "", false.ToString(), "bool")); }
            set { Settings.SetValue("Mute", value.ToString(), "", "bool"); }
        }
    }
}
