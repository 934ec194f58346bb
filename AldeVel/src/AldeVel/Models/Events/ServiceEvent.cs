/*
 * Entity that records a service event type against a string identifier. The parameterless
 * constructor leaves the type at its zero value and Identifier null.
 */
using AldeVel.Models.Base;
using System.ComponentModel.DataAnnotations;

namespace AldeVel.Models.Events
{
    public class ServiceEvent : Entity
    {
        public ServiceEventTypes EventType { get; set; }

        public string Identifier { get; set; }

        public ServiceEvent()
        {
        }

        public ServiceEvent(ServiceEventTypes eventType, string identifier)
        {
            EventType = eventType;
            Identifier = identifier;
        }
    }
}
