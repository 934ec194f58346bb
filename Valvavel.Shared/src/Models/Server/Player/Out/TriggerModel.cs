using Valvavel.Shared.Enums;
using System;

namespace Valvavel.Shared.Models.Server.Player.Out
{
    /// <summary>
    /// A trigger model when we publish it to the player, WebSocket based
    /// </summary>
    public sealed class TriggerModel
    {
        /// <summary>
        /// Timeout and ExpireDate are separate values; this model does not work one out from the
        /// other.
        /// </summary>
        public bool IsActive { get; set; }
        public bool IsTriggered { get; set; }
        public string Description { get; set; }
        public Guid Identifier { get; set; }
        public TimeSpan Timeout { get; set; }
        public DateTimeOffset ExpireDate { get; set; }

        /// <summary>
        /// Default false, shouldn't be sent by the API, but rather is local on player driven
        /// </summary>
        public bool IsLocalPlayerTrigger { get; set; }

        /// <summary>
        /// This is set when a trigger should run as a result of inactivity set on players
        /// </summary>
        public bool IsInactivity { get; set; }
    }
}
