/*
 * One layer of a playlist segment: an identifier, its list of media bookings, a master flag and a
 * trigger id with its action.
 */
using System.Collections.Generic;
using AldeVel.Models.Base;

namespace AldeVel.Models.Playlist
{
    public class PlaylistLayer : Entity
    {
        #region gets / sets
        public string LayerIdentifier { get; set; }
        public List<MediaBooking> MediaBookings { get; set; }
        public bool IsMaster { get; set; }
        public int TriggerId { get; set; }
        public TriggerActions TriggerAction { get; set; }
        #endregion

        /// <summary>
        /// MediaBookings stays null here. PlaylistSegment.HasNoMediaBookings reads its Count, so it
        /// must be set before that call.
        /// </summary>
        public PlaylistLayer()
        {
        }

        public PlaylistLayer(string layerIdentifier, List<MediaBooking> mediaBookings, bool isMaster, int triggerId, TriggerActions triggerAction)
        {
            LayerIdentifier = layerIdentifier;
            MediaBookings = mediaBookings;
            IsMaster = isMaster;
            TriggerId = triggerId;
            TriggerAction = triggerAction;
        }
    }
}
