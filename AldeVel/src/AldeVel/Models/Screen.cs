/*
 * Represents a display screen with its player, layout, layers, location, folder, bookings,
 * channels and sharing details. Two methods read the share password fields: HasPasswordUpdate
 * tells whether a protected share carries a password value, and IsEmptyPassword tells whether that
 * value is blank. OverriddenProperties starts as an empty list, and both constructors create
 * ScreenLayers.
 */
using System;
using System.Collections.Generic;
using AldeVel.Attributes;
using AldeVel.Models.Base;
using AldeVel.Models.Common;

namespace AldeVel.Models
{
    public class Screen : GroupResource, IOverridableProperties, IInheretedProperties, IHasFallbackImageMedia
    {
        [Patchable]
        public bool IsActive { get; set; }

        public bool HasLicense { get; set; }

        public bool IsDemo { get; set; }

        public bool IsPreregistered { get; set; }

        public List<string> OverriddenProperties { get; set; } = new List<string>();

        public bool IsOnline { get; set; }
        [Changable]
        public Player Player { get; set; }

        [Changable]
        public ScreenLayout ScreenLayout { get; set; }

        [Updatable]
        public RenderProperties RenderProperties { get; set; }

        public List<ScreenLayer> ScreenLayers { get; set; }

        /// <summary>
        /// PrimaryLayerId is a plain id, not a link to one of ScreenLayers, so nothing here keeps
        /// it matching that list.
        /// </summary>
        public int PrimaryLayerId { get; set; }

        public float LocationLat { get; set; }

        public float LocationLong { get; set; }

        [Changable]
        public ScreenFolder Folder { get; set; }

        public string Status { get; set; }

        public bool IsFavorite { get; set; }

        public ScreenTypes ScreenType { get; set; }

        public PlayerTypes PlayerType { get; set; }

        public ScreenSupportStatus SupportStatus { get; set; }

        public bool IsShared { get; set; }

        public string ShareToken { get; set; }

        public DateTime? ShareTokenExpirationUtcDate { get; set; }

        public string ShareTokenPassword { get; set; }

        public bool ShareProtectedByPassword { get; set; }

        public Media FallbackImage { get; set; }
        
        public List<Booking> Bookings { get; set; }

        public List<Layer> UsedChannels { get; set; }

        public List<ScreenChannel> ConnectedChannels { get; set; }

        public bool IsInherited { get; set; }

        public bool SleepOnEmptySchedule { get; set; }

        public Screen() : base()
        {
            this.ScreenLayers = new List<ScreenLayer>();
        }

        public Screen(int id)
        {
            this.Id = id;
            this.ScreenLayers = new List<ScreenLayer>();
        }

        /// <summary>
        /// Returns true only when sharing is password-protected and ShareTokenPassword is not null.
        /// An empty string still counts, so a protected screen with password "" returns true here
        /// while IsEmptyPassword also returns true for it.
        /// </summary>
        public bool HasPasswordUpdate()
        {
            if (!ShareProtectedByPassword)
                return false;

            if (ShareTokenPassword == null)
                return false;

            return true;
        }

        public bool IsEmptyPassword()
        {
            // Null, empty and whitespace-only passwords such as "  " all count as empty.
            return string.IsNullOrWhiteSpace(ShareTokenPassword);
        }
    }
}
