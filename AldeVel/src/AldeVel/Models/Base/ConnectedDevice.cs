/*
 * Abstract Device that adds connection state: last-seen time, an online flag, an IP address and a
 * free-text status.
 */
using System;

namespace AldeVel.Models.Base
{
    public abstract class ConnectedDevice : Device
    {
        public DateTimeOffset LastSeen { get; set; }
        public bool IsOnline { get; set; }
        public string IpAddress { get; set; }
        public string Status { get; set; }
    }
}
