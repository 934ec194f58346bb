/*
 * Outbound description of one media item. It covers identity, type, conversion state, size, file
 * details and links. Settings, smart data and metadata each travel as JSON text inside small
 * wrapper models.
 */
using Valvavel.Shared.Enums;
using Valvavel.Shared.Models.Server.MetaData.Out;
using Valvavel.Shared.Models.Server.Settings.Out;
using System;

namespace Valvavel.Shared.Models.Server.Media.Out
{
    /// <summary>
    /// Information about a specific MediaItem
    /// </summary>
    public class MediaItemModel
    {
        public int Id { get; set; }
        public Guid Identifier { get; set; }
        public string Name { get; set; }
        public MediaTypes MediaType { get; set; }
        /// <summary>
        /// Nullable, so a missing conversion state stays distinct from Done, which is 0.
        /// </summary>
        public MediaStatuses? ConversionStatus { get; set; }
        public TimeSpan? DefaultDuration { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string Tags { get; set; }
        public string Checksum { get; set; }
        public int SortOrder { get; set; }
        public string Extension { get; set; }
        public SettingsModel Settings { get; set; }

        /// <summary>
        /// Same SettingsModel shape as Settings: JSON text plus a SettingsTypes value.
        /// </summary>
        public SettingsModel SmartData { get; set; }
        public MetaDataModel MetaData { get; set; }

        public string Path { get; set; }
        public long Size { get; set; }

        public string MediaUrl { get; set; }
        public string ThumbnailUrl { get; set; }
        public Guid OwnerSiteIdentifier { get; set; }
        /// <summary>
        /// Null when no modification time is given.
        /// </summary>
        public DateTimeOffset? ModifiedDate { get; set; }
    }
}
