/*
 * Describes one player software version with its key, target player type, active flag and attached
 * media. Version, VersionKey and IsActive are marked Patchable, while PlayerType and Media are
 * not.
 */
using AldeVel.Attributes;
using AldeVel.Models.Base;
using System;

namespace AldeVel.Models
{
    public class PlayerVersion : AldeVel.Models.Base.Resource
    {
        [Patchable]
        public string Version { get; set; }
        [Patchable]
        public String VersionKey { get; set; }
        public PlayerTypes PlayerType { get; set; }
        [Patchable]
        public bool IsActive { get; set; }
        
        public Media Media { get; set; }

        public PlayerVersion(): base()
        { }

    }
}
