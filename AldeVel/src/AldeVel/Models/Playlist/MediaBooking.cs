/*
 * A resource that groups a list of media elements with a total duration and a media type, plus
 * fields naming the booking it belongs to. The parameterless constructor always supplies an empty
 * element list. The full constructor takes the list from the caller as given.
 */
using System;
using System.Collections.Generic;
using AldeVel.Attributes;
using AldeVel.Models.Base;

namespace AldeVel.Models.Playlist
{
    public class MediaBooking : Resource
    {
        public MediaTypes MediaType { get; set; }

        /// <summary>
        /// TotalDuration is stored as set and is not computed from the durations of the elements.
        /// </summary>
        public TimeSpan TotalDuration { get; set; }

        public string BookingIdentifier { get; set; }

        public int BookingId { get; set; }

        public string BookingName { get; set; }

        [Updatable]
        public List<MediaBookingElement> MediaBookingElements { get; set; }
        
        public MediaBooking()
        {
            MediaBookingElements = new List<MediaBookingElement>();
        }

        /// <summary>
        /// This constructor leaves BookingIdentifier, BookingId and BookingName unset. It stores
        /// the passed list itself, so a null argument leaves MediaBookingElements null.
        /// </summary>
        public MediaBooking( int id, string name, TimeSpan totalDuration, List<MediaBookingElement> mediaBookingElements, MediaTypes mediaType)
        {
            Id = id;
            Name = name;
            TotalDuration = totalDuration;
            MediaBookingElements = mediaBookingElements;
            MediaType = mediaType;
        }
    }
}
