/*
 * Smaller media item description for players: identity, checksum and file details, tied to a site.
 * PlayerVersionModel embeds it as MediaItem.
 */
using System;

namespace Valvavel.Shared.Models.Server.Player.Out
{
    public sealed class MediaItemModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public Guid Identifier { get; set; }
        public string Checksum { get; set; }
        public string Extension { get; set; }
        public string Path { get; set; }
        public long Size { get; set; }
        public Guid SiteIdentifier { get; set; }
    }
}
