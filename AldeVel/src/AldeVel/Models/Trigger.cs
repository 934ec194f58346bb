/*
 * Describes a trigger with active and triggered flags, a timeout, an expiry date, a local-player
 * flag, settings and a link to a screen and its screen triggers. The id constructors chain to the
 * parameterless one.
 */
using AldeVel.Attributes;
using AldeVel.Models.Base;
using AldeVel.Models.Settings;
using System;
using System.Collections.Generic;

namespace AldeVel.Models
{
    public class Trigger : GroupResource
    {
        [Patchable]
        public bool IsActive { get; set; }
        [Patchable]
        public bool IsTriggered { get; set; }
        /// <summary>
        /// Timeout and ExpireDate are non-nullable, so an unset trigger has TimeSpan.Zero and
        /// DateTimeOffset.MinValue.
        /// </summary>
        [Patchable]
        public TimeSpan Timeout { get; set; }
        [Patchable]
        public DateTimeOffset ExpireDate { get; set; }
        [Patchable]
        public bool IsLocalPlayerTrigger { get; set; }

        public BaseSettings Settings { get; set; }

        /// <summary>
        /// ScreenTriggers is not created by any constructor here and stays null until it is
        /// assigned.
        /// </summary>
        public List<Trigger> ScreenTriggers { get; set; }
        public Screen Screen { get; set; }

        public bool IsInactivity { get; set; }

        public Trigger(): base()
        {

        }

        public Trigger(int id) : this()
        {
            this.Id = id;
        }

        public Trigger(int id, bool isActive) : this() 
        {
            this.Id = id;
            IsActive = isActive;
        }
    }
}
