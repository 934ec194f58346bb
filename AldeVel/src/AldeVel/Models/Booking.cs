/*
 * Models a booking resource that ties media bookings to layers, screens, tag filters or screen
 * folders over a start and end time, with cron limits, recurring daily times, repeat counts and
 * revisions. Patchable and Updatable mark properties for whatever code reads those attributes by
 * reflection. The constructors differ in which lists they create, and the copy constructor swaps
 * in new recurring times and a cron limit. CreateBookingWithFallbackImage builds a ready-made
 * published booking that shows one image.
 */
using AldeVel.Attributes;
using AldeVel.Entities;
using AldeVel.Models.Base;
using AldeVel.Models.Playlist;
using AldeVel.Models.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace AldeVel.Models
{
    public class Booking : Resource
    {
        [Patchable]
        public BookingStatus Status { get; set; }

        [Patchable]
        public BookingPriorityOld Priority { get; set; }

        [Patchable]
        public Nullable<DateTimeOffset> StartTime { get; set; }

        [Patchable]
        public Nullable<DateTimeOffset> EndTime { get; set; }

        [Patchable]
        public bool IsCronInterval { get; set; }

        [Patchable]
        public string CronLimit { get; set; }

        [Patchable]
        public int RepeatCount { get; set; }

        [Patchable]
        public int ContentCount { get; set; }

        [Patchable]
        public TimeSpan Duration { get; set; }

        [Patchable]
        public bool IsPermanent { get; set; }

        [Patchable]
        public bool IsAllDayBooking { get; set; }

        [Patchable]
        public TimeSpan RecurringStartTime { get; set; }

        [Patchable]
        public TimeSpan RecurringEndTime { get; set; }

        /// <summary>
        /// The initializer gives MediaBookings a list before any constructor body runs, but every
        /// constructor below assigns its own list over it; if a caller passes null, MediaBookings
        /// ends up null.
        /// </summary>
        [Updatable]
        public List<MediaBooking> MediaBookings { get; set; } = new List<MediaBooking>();

        /// <summary>
        /// Layers has no initializer, so it stays null in any constructor that does not assign it,
        /// such as the tag filter overload.
        /// </summary>
        [Updatable]
        public List<Layer> Layers { get; set; }

        public List<Screen> Screens { get; set; }

        [Updatable]
        public List<TagFilter> TagFilters { get; set; }

        [Updatable]
        public List<ScreenFolder> ScreenFolders { get; set; }

        [Patchable]
        public ResourceTypes BookingType { get; set; }

        public bool IsFavorite { get; set; }

        public Media BookingEffectMedia { get; set; }

        [Updatable]
        public BaseSettings Settings { get; set; }

        public List<Revision> Revisions { get; set; }

        public bool IsCurrentRevision { get; set; }

        public bool IsReadOnly { get; set; }

        public bool OverrideScreenActiveTime { get; set; }

        #region public properties
        public List<Schedule> Schedules { get; set; }
        #endregion

        /// <summary>
        /// Sets six lists to empty; Schedules is not assigned so it stays null, and Priority,
        /// Status and BookingType take their enum zero values.
        /// </summary>
        public Booking()
        {
            MediaBookings = new List<MediaBooking>();
            Layers = new List<Layer>();
            Screens = new List<Screen>();
            Revisions = new List<Revision>();
            TagFilters = new List<TagFilter>();
            ScreenFolders = new List<ScreenFolder>();
        }

        /// <summary>
        /// Takes layers; TagFilters and ScreenFolders start empty, but Screens, Revisions and
        /// Schedules stay null. This and the next overload differ only in the eighth parameter, so
        /// a call passing a bare null there fails to compile as ambiguous until it is cast to
        /// List&lt;Layer&gt; or List&lt;TagFilter&gt;.
        /// </summary>
        public Booking(string name, BookingPriorityOld priority, DateTimeOffset startTime, DateTimeOffset endTime, bool isCronInterval, TimeSpan recurringStartTime, TimeSpan recurringEndTime, List<Layer> layers, List<MediaBooking> mediaBookings, BookingStatus status, string cronLimit, int repeatCount, TimeSpan duration, ResourceTypes bookingType)
        {
            Name = name;
            Priority = priority;
            StartTime = startTime;
            EndTime = endTime;
            IsCronInterval = isCronInterval;
            RecurringStartTime = recurringStartTime;
            RecurringEndTime = recurringEndTime;
            Layers = layers;
            MediaBookings = mediaBookings;
            Status = status;
            CronLimit = cronLimit;
            RepeatCount = repeatCount;
            Duration = duration;
            TagFilters = new List<TagFilter>();
            ScreenFolders = new List<ScreenFolder>();
            BookingType = bookingType;
        }

        /// <summary>
        /// Takes tag filters instead of layers and creates no lists of its own, so Layers, Screens,
        /// ScreenFolders, Revisions and Schedules all stay null.
        /// </summary>
        public Booking(string name, BookingPriorityOld priority, DateTimeOffset startTime, DateTimeOffset endTime, bool isCronInterval, TimeSpan recurringStartTime, TimeSpan recurringEndTime, List<TagFilter> tagfilters, List<MediaBooking> mediaBookings, BookingStatus status, string cronLimit, int repeatCount, TimeSpan duration, ResourceTypes bookingType)
        {
            Name = name;
            Priority = priority;
            StartTime = startTime;
            EndTime = endTime;
            IsCronInterval = isCronInterval;
            RecurringStartTime = recurringStartTime;
            RecurringEndTime = recurringEndTime;
            TagFilters = tagfilters;
            MediaBookings = mediaBookings;
            Status = status;
            CronLimit = cronLimit;
            RepeatCount = repeatCount;
            Duration = duration;
            BookingType = bookingType;
        }

        /// <summary>
        /// Copies a booking, keeping its Id, but takes recurring start, end and cron limit from the
        /// arguments. Each list is a new List over the original's elements, so adding or removing
        /// items on the copy leaves the original's list alone. The elements themselves, plus
        /// Settings and BookingEffectMedia, are the same objects in both. A null list in the
        /// original becomes an empty one here.
        /// </summary>
        public Booking(Booking originalBooking, TimeSpan recurringStartTime, TimeSpan recurringEndTime, string cronLimit)
        {
            // Id and Name are the only inherited members set here.
            Id = originalBooking.Id;
            Name = originalBooking.Name;
            Priority = originalBooking.Priority;
            Status = originalBooking.Status;
            StartTime = originalBooking.StartTime;
            EndTime = originalBooking.EndTime;
            IsPermanent = originalBooking.IsPermanent;
            IsAllDayBooking = originalBooking.IsAllDayBooking;
            RepeatCount = originalBooking.RepeatCount;
            Duration = originalBooking.Duration;
            ContentCount = originalBooking.ContentCount;
            RecurringStartTime = recurringStartTime;
            RecurringEndTime = recurringEndTime;
            IsCronInterval = originalBooking.IsCronInterval;
            Layers = originalBooking.Layers != null ? new List<Layer>(originalBooking.Layers) : new List<Layer>();
            Screens = originalBooking.Screens != null ? new List<Screen>(originalBooking.Screens) : new List<Screen>();
            TagFilters = originalBooking.TagFilters != null ? new List<TagFilter>(originalBooking.TagFilters) : new List<TagFilter>();
            ScreenFolders = originalBooking.ScreenFolders != null ? new List<ScreenFolder>(originalBooking.ScreenFolders) : new List<ScreenFolder>();
            CronLimit = cronLimit;
            MediaBookings = originalBooking.MediaBookings != null ? new List<MediaBooking>(originalBooking.MediaBookings) : new List<MediaBooking>();
            BookingType = originalBooking.BookingType;
            IsFavorite = originalBooking.IsFavorite;
            BookingEffectMedia = originalBooking.BookingEffectMedia;
            Settings = originalBooking.Settings;
            Revisions = originalBooking.Revisions != null ? new List<Revision>(originalBooking.Revisions) : new List<Revision>();
            IsCurrentRevision = originalBooking.IsCurrentRevision;
            IsReadOnly = originalBooking.IsReadOnly;
            OverrideScreenActiveTime = originalBooking.OverrideScreenActiveTime;
            Schedules = originalBooking.Schedules != null ? new List<Schedule>(originalBooking.Schedules) : new List<Schedule>();
        }

        /// <summary>
        /// Builds a published booking with fixed id -1000 for both itself and its single media
        /// booking, so every call returns objects with the same ids. It gets one Layer carrying
        /// only layerId and one element showing fallbackImage, stored as given, full screen for an
        /// hour with empty settings. Starting from the parameterless constructor leaves Screens,
        /// Revisions, TagFilters and ScreenFolders empty and Schedules null.
        /// </summary>
        public static Booking CreateBookingWithFallbackImage(DateTimeOffset startTime, DateTimeOffset endTime, int layerId, Media fallbackImage)
        {
            return new Booking()
            {
                Id = -1000,
                Name = "FallbackImage",
                Priority = BookingPriorityOld.InternalBlackScreen,
                Status = BookingStatus.Published,
                BookingType = ResourceTypes.Booking,
                StartTime = startTime,
                EndTime = endTime,
                IsCronInterval = false,
                CronLimit = "0 0/0 0/0 ? 1/1 MON,TUE,WED,THU,FRI,SAT,SUN/1 1/1",
                Layers = new List<Layer>()
                {
                    new Layer() {Id = layerId}
                },   
                MediaBookings = new List<MediaBooking>()
                {
                    new MediaBooking(-1000, "FallbackImage", TimeSpan.FromHours(1), new List<MediaBookingElement>()
                    {
                        new MediaBookingElement()
                        {
                            Media = fallbackImage,
                            Duration = TimeSpan.FromHours(1),
                            Settings = new BaseSettings(),
                            FullScreen = true
                        }
                    }, MediaTypes.Image)
                }
            };
        }
    }
}
