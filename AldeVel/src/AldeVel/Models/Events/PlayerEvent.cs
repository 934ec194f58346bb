/*
 * Entity that records a player event type for an identifier, with an optional message.
 * Constructors set none, two or all three of these.
 */
using AldeVel.Models.Base;
using System.ComponentModel.DataAnnotations;

namespace AldeVel.Models.Events
{
    public class PlayerEvent : Entity
    {
        
        public PlayerEventTypes EventType { get; set; }

        public string Identifier { get; set; }

        public string Message { get; set; }

        public PlayerEvent() { }

        public PlayerEvent(PlayerEventTypes EventType, string Identifier)
        {
            this.EventType = EventType; this.Identifier = Identifier;
        }

        public PlayerEvent(PlayerEventTypes EventType, string Identifier, string message)
        {
            this.EventType = EventType; this.Identifier = Identifier; Message = message;
        }

        /// <summary>
        /// Joins identifier, enum name and message with '#'. A null Message becomes empty text, so
        /// identifier "p1" with a type named X gives "p1#X#".
        /// </summary>
        public string GetEventIdentifier()
        {
            return Identifier + "#" + EventType.ToString() + "#" + Message;
        }

    }
}
