/*
 * Pairs a host name with the database connection settings used for setup.
 */
using System;

namespace AldeVel.Models.Settings
{
    public class SetupSettings
    {
        public SetupSettings() { }
        public String Hostname { get; set; }
        public ConnectionSettings ConnectionSettings { get; set; }
    }
}
