/*
 * Holds folder booking element options: the merge and duration choices, a take count, and the
 * Alternate and SubFolders switches, all kept as typed text in the inherited Settings bag. The
 * constructor writes each default explicitly, after the base constructor has created Settings and
 * run SetAllDefault.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace AldeVel.Models.Settings
{
    public class FolderMediaBookingElementSettings : MediaBookingElementSettings
    {
        [IgnoreDataMember]
        [JsonIgnore]
        public MergeType MergeType
        {
            get
            {
                // Only a stored name that exactly matches a MergeType member is parsed; any other
                // text falls back to Standard.
                if (Enum.IsDefined(typeof(MergeType), Settings.GetValue("MergeType", "", MergeType.Standard.ToString(), "MergeType")))
                    return (MergeType)Enum.Parse(typeof(MergeType), Settings.GetValue("MergeType"));
                else return MergeType.Standard;
            }
            set { Settings.SetValue("MergeType", value.ToString(), "", "MergeType"); }
        }
        [IgnoreDataMember]
        [JsonIgnore]
        public DurationType DurationType
        {
            get
            {
                // Unlike the channel settings, the fallback here is Auto, not Standard.
                if (Enum.IsDefined(typeof(DurationType), Settings.GetValue("DurationType", "", DurationType.Auto.ToString(), "DurationType")))
                    return (DurationType)Enum.Parse(typeof(DurationType), Settings.GetValue("DurationType"));
                else return DurationType.Auto;
            }
            set { Settings.SetValue("DurationType", value.ToString(), "", "DurationType"); }
        }
        [IgnoreDataMember]
        [JsonIgnore]
        public int Take
        {
            // int.Parse throws on non-numeric text; an unset value reads as 0.
            get { return int.Parse(Settings.GetValue("Take", "", "0", "int")); }
            set { Settings.SetValue("Take", value.ToString(), "", "int"); }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public bool Alternate
        {
            get { return bool.Parse(Settings.GetValue("Alternate", "", false.ToString(), "bool")); }
            set { Settings.SetValue("Alternate", value.ToString(), "", "bool"); }
        }
        [IgnoreDataMember]
        [JsonIgnore]
        public bool SubFolders
        {
            get { return bool.Parse(Settings.GetValue("SubFolders", "", false.ToString(), "bool")); }
            set { Settings.SetValue("SubFolders", value.ToString(), "", "bool"); }
        }
        /// <summary>
        /// Runs after the base constructor, so Settings already exists when these setters write to
        /// it.
        /// </summary>
        public FolderMediaBookingElementSettings()
        {
            MergeType = MergeType.Standard;
            DurationType = DurationType.Auto;
            Take = 0;
            Alternate = false;
            SubFolders = false;
        }
    }
}
