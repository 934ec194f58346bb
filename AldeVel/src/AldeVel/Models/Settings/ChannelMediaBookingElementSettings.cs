/*
 * Exposes the merge and duration choices of a channel booking element as enum properties, stored
 * by member name in the inherited Settings bag. Each getter checks that the stored text names a
 * member before parsing it, so unknown text falls back to Standard instead of throwing.
 */
using System;
using System.Data.SqlTypes;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace AldeVel.Models.Settings
{
    public class ChannelMediaBookingElementSettings : MediaBookingElementSettings
    {
        [IgnoreDataMember]
        [JsonIgnore]
        public MergeType MergeType
        {
            get
            {
                // Enum.IsDefined with a string matches member names exactly and case-sensitively,
                // so lower-case "standard" fails the check and yields Standard.
                if (Enum.IsDefined(typeof(MergeType), Settings.GetValue("MergeType", "", MergeType.Standard.ToString(), "MergeType")))
                    return (MergeType)Enum.Parse(typeof(MergeType), Settings.GetValue("MergeType"));
                else return MergeType.Standard;
            }
            set { Settings.SetValue("MergeType", value.ToString()); }
        }
        [IgnoreDataMember]
        [JsonIgnore]
        public DurationType DurationType
        {
            get
            {
                if (Enum.IsDefined(typeof(DurationType), Settings.GetValue("DurationType", "", DurationType.Standard.ToString(), "DurationType")))
                    return (DurationType)Enum.Parse(typeof(DurationType), Settings.GetValue("DurationType"));
                else return DurationType.Standard;
            }
            set { Settings.SetValue("DurationType", value.ToString()); }
        }
    }
}
