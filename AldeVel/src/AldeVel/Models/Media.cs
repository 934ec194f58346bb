using System;

using System.Collections.Generic;
using AldeVel.Attributes;
using AldeVel.Models;
using AldeVel.Models.Base;
using AldeVel.Models.Settings;
using Newtonsoft.Json;

namespace AldeVel.Models
{
    /// <summary>
    /// A media description
    /// </summary>
    public class Media : Resource
    {
        #region Properties

        /// <summary>
        /// The media size in bytes
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// The desired duration to keep this media rendered on the player
        /// </summary>
        [Patchable]
        public TimeSpan DefaultDuration { get; set; }

        /// <summary>
        /// Is the media an original instead of an alternative sized version
        /// </summary>
        public bool IsOriginal { get; set; }

        /// <summary>
        /// The media type (image, movie, document, etc)
        /// </summary>
        public MediaTypes MediaType { get; set; }

        /// <summary>
        /// The file extension
        /// </summary>
        public string Extension { get; set; }

        /// <summary>
        /// The MD5 checksum of the file
        /// </summary>
        public string Checksum { get; set; }

        /// <summary>
        /// The media folder this media resides in
        /// </summary>
        [Changable]
        public MediaFolder Folder { get; set; }

        /// <summary>
        /// Layer shown in this media's channel slot; unrelated to the Children list below.
        /// </summary>
        public Layer Channel { get; set; }

        /// <summary>
        /// Additional smart data configuration
        /// </summary>
        public SmartData SmartData { get; set; }

        /// <summary>
        /// The file name with the extension included
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// The width of the media
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// The height of the media
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// An (hidden) media identifier to find the media through the import files
        /// </summary>
        public string UpgradeIdentifier { get; set; }

        /// <summary>
        /// The location of the media
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// The default media settings
        /// </summary>
        [Updatable]
        public BaseSettings DefaultSettings { get; set; }

        /// <summary>
        /// The media status to publish 
        /// </summary>
        public MediaStatuses MediaStatus { get; set; }

        /// <summary>
        /// Estimated statistics of a media resource
        /// </summary>
        public MediaStatistic Statistic { get; set; }

        /// <summary>
        /// Sort order used by sort type, SortOrder
        /// </summary>
        public int SortOrder { get; set; }

        /// <summary>
        /// Url to reach media, is nullable. Defined by server triggerd by setting for enableMediaServer.
        /// Data created only on response.
        /// </summary>
        public string MediaUrl { get; set; }

        /// <summary>
        /// Optional publish date
        /// </summary>
        public DateTimeOffset? ValidFrom { get; set; }

        /// <summary>
        /// Optional expiry date
        /// </summary>
        public DateTimeOffset? ValidTo { get; set; }

        /// <summary>
        /// Returns if the media is valid based on a check agains the ValidFrom, ValidTo dates
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// Per-item flag kept on the media itself, set independently of IsValid and MediaStatus.
        /// </summary>
        public bool IsFavorite { get; set; }

        /// <summary>
        /// Defines if _this_ media is a shortcut not a real media.
        /// </summary>
        public bool IsShortcut { get; set; }

        /// <summary>
        /// collection of media that exist or not for the media type mime type
        /// </summary>
        public SmartMetaData MetaData { get; set; }

        /// <summary>
        /// item will be deployed to those player types
        /// </summary>
        public string ExcludeTags { get; set; }

        /// <summary>
        /// specific for media libary folder items
        /// </summary>
        public MediaFolder MFolder { get; set; }

        /// <summary>
        /// when creating the thumbnail
        /// </summary>
        public DateTimeOffset? ThumbnailCreateDate { get; set; }

        /// <summary>
        /// Theme attached to this media; HasDefaultTemplateTheme tells whether it is the default or
        /// a custom one.
        /// </summary>
        public TemplateTheme TemplateTheme { get; set; }

        /// <summary>
        /// Used when we request a templates template theme, how to know if this is the default
        /// theme or a custom
        /// </summary>
        public bool HasDefaultTemplateTheme { get; set; }

        /// <summary>
        /// Plain flag with no logic in this class; nothing here derives it from Width or Height.
        /// </summary>
        public bool IsFullScreen { get; set; }

        /// <summary>
        /// Med Ionicon for the media
        /// </summary>
        public string Icon { get; set; }

        /// <summary>
        /// The CloudSync fields below are plain values; nothing in this class keeps them consistent
        /// with each other.
        /// </summary>
        public bool IsCloudSyncEnabled { get; set; }

        public string CloudSyncProviderName { get; set; }

        public string CloudSyncFileId { get; set; }

        public DateTimeOffset? CloudSyncLastDate { get; set; }

        public DateTimeOffset? CloudModifiedDate { get; set; }

        public string CloudModifiedBy { get; set; }

        public string Source { get; set; }

        public string SourceId { get; set; }

        public string CloudSyncStatus { get; set; }

        public string CloudSyncErrorMessage { get; set; }
        /// <summary>
        /// Serialized json storing the content data of a HtmlWidget
        /// </summary>
        public string HtmlWidgetData { get; set; }

        /// <summary>
        /// The child media for this media (not a duplicate, or a full copy)
        /// </summary>
        public List<Media> Children { get; set; } = new List<Media>();

        /// <summary>
        /// Every collection starts as an empty list so callers can add or iterate without a null
        /// check, unless a serializer or caller assigns null.
        /// </summary>
        public List<Layer> DirectMediaLayers { get; set; } = new List<Layer>();

        public List<ScreenLayoutTheme> LogoInScreenLayoutThemes { get; set; } = new List<ScreenLayoutTheme>();

        public List<ScreenLayoutTheme> BackgroundInScreenLayoutThemes { get; set; } = new List<ScreenLayoutTheme>();

        public List<Booking> Bookings { get; set; } = new List<Booking>();

        /// <summary>
        /// UsedMedia and MediaUsedBy are the two directions of one usage relation; this class does
        /// not keep them in step.
        /// </summary>
        public List<Media> UsedMedia { get; set; } = new List<Media>();
        public List<Media> MediaUsedBy { get; set; } = new List<Media>();
        public List<Layer> UsedChannels { get; set; } = new List<Layer>();
        public List<TemplateTheme> LightLogoInTemplateThemes { get; set; } = new List<TemplateTheme>();
        public List<TemplateTheme> DarkLogoInTemplateThemes { get; set; } = new List<TemplateTheme>();
        public List<TemplateTheme> BackgroundInTemplateThemes { get; set; } = new List<TemplateTheme>();
        public List<TemplateTheme> FontInTemplateThemes { get; set; } = new List<TemplateTheme>();
        public List<TemplateDatasource> TemplateDatasources { get; set; } = new List<TemplateDatasource>();
        #endregion

        #region Constructors

        /// <summary>
        /// Leaves Id at the base default; the collection initializers above still run.
        /// </summary>
        public Media() : base()
        {
        }

        /// <summary>
        /// Does not chain to base(), but field initializers still run, so the lists are non-null
        /// here too.
        /// </summary>
        public Media(int id)
        {
            Id = id;
        }

        /// <summary>
        /// Sets only the file metadata; Folder, Path, Checksum and the date and cloud fields stay
        /// at their defaults.
        /// </summary>
        public Media(int id, string name, long size, TimeSpan defaultDuration, bool isOriginal,
        MediaTypes mediaType, string extension, string fileName, int width, int height,
        string upgradeIdentifier, MediaStatuses mediaStatus)
        {
            Id = id;
            Name = name;
            FileName = fileName;
            Extension = extension;
            MediaType = mediaType;
            DefaultDuration = defaultDuration;
            IsOriginal = isOriginal;
            Size = size;
            Width = width;
            Height = height;
            UpgradeIdentifier = upgradeIdentifier;
            MediaStatus = mediaStatus;
        }

        #endregion

        /// <summary>
        /// Determines if this media item is one of the smart resource types.
        /// </summary>
        /// <returns>If the media is a smart media type or not.</returns>
        public bool IsSmartResource()
        {
            // Only SmartMedia and SmartTemplate count; any other MediaType returns false.
            return (MediaType == MediaTypes.SmartMedia || MediaType == MediaTypes.SmartTemplate);
        }
    }
}
