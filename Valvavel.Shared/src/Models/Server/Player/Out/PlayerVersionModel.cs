/*
 * Outbound description of a player software version for one PlayerTypes value, with a version key
 * and an active flag.
 */
using Valvavel.Shared.Enums;
using System;

namespace Valvavel.Shared.Models.Server.Player.Out
{
    public sealed class PlayerVersionModel
    {
        public int Id { get; set; }
        public Guid Identifier { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Version { get; set; }
        public string VersionKey { get; set; }
        public PlayerTypes PlayerType { get; set; }
        public bool IsActive { get; set; }
        /// <summary>
        /// This is the Player.Out MediaItemModel. ExpansionConstants.PlayerVersion defines a
        /// matching mediaitem expansion name.
        /// </summary>
        public MediaItemModel MediaItem { get; set; }
        public Guid SiteIdentifier { get; set; }
    }
}
