using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using AldeVel.Attributes;
using AldeVel.Models.Base;
using AldeVel.Models.Common;
using AldeVel.Models.Profiles;
using AldeVel.Models.Settings;

namespace AldeVel.Models
{
    /// <summary>
    /// Describes a player device with its screens, profile, media server and hardware details;
    /// besides holding data, it reads one flag from the inherited Settings.
    /// </summary>
    public class Player : ConnectedDevice
    {
        [Updatable]
        public RenderProperties RenderProperties { get; set; }

        [Updatable]
        public List<Screen> Screens { get; set; }

        [Changable]
        public PlayerProfile PlayerProfile { get; set; }

        public PlayerTypes PlayerType { get; set; }

        public string OS { get; set; }

        [Changable]
        public Service MediaServer { get; set; }

        public string RegistrationCode { get; set; }

        public DateTimeOffset? ScreenshotCreatedDate { get; set; }

        public bool SimulatedScreenshot { get; set; }

        public string LocalIpAddress { get; set; }

        public string SerialNumber { get; set; }

        public string MacAddress { get; set; }

        public string ModelName { get; set; }

        public bool UseNewPublisherIntegration { get; set; }

        [Changable]
        public PlayerVersion AvailablePlayerUpdate { get; set; }

        public Player() : base()
        {
            Screens = new List<Screen>();
        }

        public Player(int id)
        {
            Id = id;
        }

        /// <summary>
        /// The result comes from the settings data, not from the UseNewPublisherIntegration
        /// property, which this method never reads.
        /// </summary>
        public bool UseNewPublisherIntegrationSetting()
        {
            // Without settings data there is nothing to look up, so the flag counts as off.
            if (Settings == null || Settings.Data == null)
            {
                return false;
            }

            var playerSettings = new BaseSettings(Settings.Data);
            // Looks up the "useNewPublisherIntegration" key and passes the player type's enum name
            // as the second argument.
            string valueString = playerSettings.GetValue("useNewPublisherIntegration", PlayerType.ToString(), "", "string", false);
            bool value;
            // Only a value that Boolean.TryParse reads as true, such as "true" or "True", turns it
            // on; "false", "yes", "1", a null or any other value all give false.
            return Boolean.TryParse(valueString, out value) && value;
        }
    }
}
