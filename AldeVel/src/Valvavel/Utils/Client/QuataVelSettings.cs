/*
 * Holds the base Uri and connection timeout for a client; the constructor sets both, but each
 * stays publicly settable afterwards.
 */
using System;

namespace Valvavel.Utils.Client
{
    public class QuataVelSettings
    {
        public Uri UrlBase { get; set; }
        public TimeSpan ConnectionTimeout { get; set; }

        public QuataVelSettings(Uri urlBase, TimeSpan connectionTimeout)
        {
            UrlBase = urlBase;
            ConnectionTimeout = connectionTimeout;
        }
    }
}
