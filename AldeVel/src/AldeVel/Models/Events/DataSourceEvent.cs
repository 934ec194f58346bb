/*
 * Entity that records a data-source event type against a string identifier. The two-argument
 * constructor's parameters shadow the properties, so it assigns through this.
 */
using AldeVel.Models.Base;
using System.ComponentModel.DataAnnotations;

namespace AldeVel.Models.Events
{
    public class DataSourceEvent : Entity
    {

        public DataSourceEventTypes EventType { get; set; }

        public string Identifier { get; set; }

        public DataSourceEvent()
        {
        }

        public DataSourceEvent(DataSourceEventTypes EventType, string Identifier)
        {
            this.EventType = EventType; this.Identifier = Identifier;
        }
    }
}
