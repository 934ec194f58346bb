/*
 * Holds the data for one occurrence of a booking: its timing, priority, status, creator, display
 * fields, the layers, screens, screen folders and tag filters it targets, and up to three playlist
 * thumbnails. It can be built empty and filled through setters, or built in one call through the
 * full constructor. That constructor copies each argument into its property without any checks.
 */
using System;

namespace AldeVel.Models.Playlist
{
    public class BookingOccurrence : Base.Entity
    {
        #region gets / sets
        public string Name { get; set; }

        public bool IsRecurring { get; set; }

        /// <summary>
        /// Priority uses the BookingPriorityOld enum, not another priority type.
        /// </summary>
        public BookingPriorityOld Priority { get; set; }

        public DateTimeOffset StartTime { get; set; }

        public DateTimeOffset EndTime { get; set; }

        public bool ReadOnly { get; set; }

        public string Description { get; set; }

        public string NameExtra { get; set; }

        public DateTimeOffset CreatedDate { get; set; } 

        public string CreatedBy { get; set; }

        public BookingStatus Status { get; set; }

        public Base.ResourceTypes BookingType { get; set; }
        public string ColorTag { get; set; }

        public string ThumbnailUrl { get; set; }

        /// <summary>
        /// The four target lists are each kept as one string and are not parsed or checked in this
        /// class.
        /// </summary>
        public string LayerIds { get; set; }
        public string ScreenIds { get; set; }
        public string ScreenFolderIds { get; set; }
        public string TagFilterIds { get; set; }

        public bool IsAllDayBooking { get; set; }

        public bool OverrideScreenActiveTime { get; set; }

        public string PlaylistMedia1Thumbnail { get; set; }
        public string PlaylistMedia2Thumbnail { get; set; }
        public string PlaylistMedia3Thumbnail { get; set; }

        /// <summary>
        /// ScheduleId is nullable and is not a constructor parameter, so it stays null unless set
        /// afterwards.
        /// </summary>
        public int? ScheduleId { get; set; }
        #endregion

        public BookingOccurrence()
        {
            
        }

        /// <summary>
        /// Arguments are stored exactly as given. Nothing checks that start comes before end, and
        /// null strings are accepted. The three media thumbnail parameters default to null.
        /// </summary>
        public BookingOccurrence(int id, string name, bool isRecurring, BookingPriorityOld bookingPriority, DateTimeOffset start,
            DateTimeOffset end, bool isReadOnlyBooking, string description, BookingStatus bookingStatus, string extraName,
            DateTimeOffset createdDate, string createdBy, string colorTag, string thumbnailUrl, string layerIds,
            string screenIds, string screenFolderIds, string tagFilterIds, Base.ResourceTypes bookingType, bool isAllDayBooking, 
            bool overrideScreenActiveTime, string playlistMedia1Thumbnail = null, string playlistMedia2Thumbnail = null, string playlistMedia3Thumbnail = null)
        {
            // Id is inherited from Base.Entity.
            Id = id;
            Name = name;
            IsRecurring = isRecurring;
            Priority = bookingPriority;
            StartTime = start;
            EndTime = end;
            // The parameter order differs from the property order, for example isReadOnlyBooking
            // comes before description and extraName comes after bookingStatus. Call sites must
            // follow the parameter list, not the property layout.
            ReadOnly = isReadOnlyBooking;
            Description = description;
            Status = bookingStatus;
            NameExtra = extraName;
            CreatedDate = createdDate;
            CreatedBy = createdBy;
            ColorTag = colorTag;
            ThumbnailUrl = thumbnailUrl;
            LayerIds = layerIds;
            ScreenIds = screenIds;
            ScreenFolderIds = screenFolderIds;
            TagFilterIds = tagFilterIds;
            BookingType = bookingType;
            IsAllDayBooking = isAllDayBooking;
            OverrideScreenActiveTime = overrideScreenActiveTime;
            PlaylistMedia1Thumbnail = playlistMedia1Thumbnail;
            PlaylistMedia2Thumbnail = playlistMedia2Thumbnail;
            PlaylistMedia3Thumbnail = playlistMedia3Thumbnail;
        }
    }
}
