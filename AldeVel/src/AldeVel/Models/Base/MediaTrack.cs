/*
 * A count tied to a CollectHour timestamp, naming a media item and a player and also holding
 * integer references to both.
 */
using System;

namespace AldeVel.Models.Base
{
    public class MediaTrack
    {
        public int Id { get; set; }
        public DateTime CollectHour { get; set; }
        public int Count { get; set; }
        public string MediaName { get; set; }
        public string PlayerName { get; set; }
        public int MediaItem { get; set; }

        public int Player { get; set; }
    }
}
