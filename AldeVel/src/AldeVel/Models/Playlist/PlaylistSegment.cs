/*
 * A time window holding playlist layers. Segments sort by start time through IComparable.
 * HasNoMediaBookings reports whether every layer in the window has an empty booking list.
 */
using System;
using System.Collections.Generic;
using AldeVel.Models.Base;

namespace AldeVel.Models.Playlist
{
    public class PlaylistSegment : Entity, IComparable<PlaylistSegment>
    {
        #region gets / sets

        public DateTimeOffset StartTime { get; set; }

        public DateTimeOffset EndTime { get; set; }

        public List<PlaylistLayer> PlaylistLayers { get; set; }

        #endregion

        /// <summary>
        /// PlaylistLayers stays null here, so HasNoMediaBookings would throw until a list is
        /// assigned.
        /// </summary>
        public PlaylistSegment()
        {
            
        }

        public PlaylistSegment(DateTimeOffset startTime, DateTimeOffset endTime)
        {
            StartTime = startTime;
            EndTime = endTime;
            PlaylistLayers = new List<PlaylistLayer>();
        }

        #region methods

        /// <summary>
        /// Returns true when there are no layers at all, and returns false at the first layer that
        /// has any booking.
        /// </summary>
        public bool HasNoMediaBookings()
        {
            foreach (var playlistLayer in PlaylistLayers)
            {
                if (playlistLayer.MediaBookings.Count > 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only StartTime is compared and EndTime is ignored, so two segments that start together
        /// compare equal. DateTimeOffset compares instants, so 10:00+02:00 equals 08:00+00:00.
        /// </summary>
        public int CompareTo(PlaylistSegment other)
        {
            var retVal = StartTime.CompareTo(other.StartTime);

            return retVal;
        }
        #endregion
    }
}
