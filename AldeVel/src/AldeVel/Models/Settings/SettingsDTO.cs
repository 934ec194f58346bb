/*
 * Carries a batch of settings for one identifier. With DataContract serialization, Identifier and
 * Settings must be present, while Overwrite may be omitted and then stays false.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AldeVel.Models.Settings
{
    [DataContract]
    public class SettingsDTO
    {
        [DataMember(Order = 1, IsRequired = true)]
        public String Identifier { get; set; }

        [DataMember(Order = 2, IsRequired = true)]
        public List<SmartSettings> Settings { get; set; }

        [DataMember(Order = 3, IsRequired = false)]
        public Boolean Overwrite { get; set; }
    }
}
