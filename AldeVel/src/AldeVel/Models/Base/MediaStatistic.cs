/*
 * Statistics record with its own key: a show count plus lists of bookings, Layer objects held as
 * Channels, screens and media tracks.
 */
using System.Collections.Generic;

namespace AldeVel.Models.Base
{
    public class MediaStatistic
    {

        [System.ComponentModel.DataAnnotations.Key]
        public int Id { get; set; }
        public int Shows { get; set; }
        public List<Booking> Bookings { get; set; }
        public List<Layer> Channels { get; set; }
        public List<Screen> Screens { get; set; }
        public List<MediaTrack> MediaTracks { get; set; }
    }
}
