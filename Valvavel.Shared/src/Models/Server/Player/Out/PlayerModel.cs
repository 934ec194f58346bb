/*
 * Outbound player description: identity, network and version, location, type, status, screenshot
 * state and owning site.
 */
using Valvavel.Shared.Enums;
using System;

namespace Valvavel.Shared.Models.Server.Player.Out
{
    public sealed class PlayerModel
    {
        public int Id { get; set; }
        public Guid Identifier { get; set; }
        public string Name { get; set; }
        public bool Authenticated { get; set; }
        public string IpAddress { get; set; }
        public string Version { get; set; }
        public float Latitude { get; set; }
        public float Longitude { get; set; }
        public PlayerTypes PlayerType { get; set; }
        public DateTime LastSeen { get; set; }
        public bool StatusEmailed { get; set; }
        public string RegistrationCode { get; set; }
        /// <summary>
        /// Nullable, so it is null when no screenshot time is given.
        /// </summary>
        public DateTime? ScreenshotCreatedDate { get; set; }
        /// <summary>
        /// ValvavelConstants.Players sets StatusMaxLength to 16. IpAddress, Version,
        /// RegistrationCode and OS limits there are 256.
        /// </summary>
        public string Status { get; set; }
        public bool SimulatedScreenshot { get; set; }
        public string OS { get; set; }
        /// <summary>
        /// Null when no stop time is given.
        /// </summary>
        public DateTime? ServerLoggingStopOnUtc { get; set; }
        public Guid SiteIdentifier { get; set; }
    }
}
