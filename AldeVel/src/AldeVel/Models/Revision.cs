/*
 * Records who created a revision and when, linked to the booking it belongs to.
 */
using System;
using AldeVel.Attributes;
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class Revision : Entity
    {
        public System.DateTimeOffset CreatedDate { get; set; }
        public string CreatedUser { get; set; }

        [Patchable]
        public Booking Booking { get; set; }
    }
}
