/*
 * Adds a RenderAsVideo switch to the media booking element settings, stored as "True" or "False"
 * text and read as false when unset.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace AldeVel.Models.Settings
{
    public class PowerPointMediaBookingElementSettings : MediaBookingElementSettings
    {
        public PowerPointMediaBookingElementSettings()
        { }

        [IgnoreDataMember]
        [JsonIgnore]
        public bool RenderAsVideo
        {
            get { return bool.Parse(Settings.GetValue("RenderAsVideo", "", false.ToString(), "bool")); }
            set { Settings.SetValue("RenderAsVideo", value.ToString(), "", "bool"); }
        }
    }
}
