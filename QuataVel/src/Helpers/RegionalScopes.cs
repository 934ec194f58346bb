using System;
using System.Linq;

namespace QuataVel.Helpers
{
    // Resolves the region neutral scopes ("sdm-eu", "sdm-signalr-eu") to the identity
    // server they actually exist on. Sending "sdm-eu" alone to the Australian host
    // is invalid_scope, because the au identity server registers "sdm-au" / "sdm-signalr-au".
    public static class RegionalScopes
    {
        private const string AustraliaHost = "au.valvavelcloud.com";
        private const string StagingHost = "staging.valvavelcloud.com";

        /// <summary>
        /// Rewrites each regional scope for the host's region and leaves all others untouched, e.g.
        /// "openid sdm-eu" for the au host gives "openid sdm-au". Null scopes give an empty string.
        /// </summary>
        public static string ForHost(string host, string scopes)
        {
            string region = RegionOf(host);

            return string.Join(" ", (scopes ?? string.Empty)
                .Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries)
                .Select(scope => ForRegion(scope, region)));
        }

        private static string ForRegion(string scope, string region)
        {
            switch (scope)
            {
                case "sdm-eu":
                case "sdm-au":
                case "sdm-staging":
                    return "sdm-" + region;

                case "sdm-signalr-eu":
                case "sdm-signalr-au":
                case "sdm-signalr-staging":
                    return "sdm-signalr-" + region;

                default:
                    return scope;
            }
        }

        /// <summary>
        /// Any host that is neither the Australian nor the staging host, including a null one,
        /// counts as eu.
        /// </summary>
        private static string RegionOf(string host)
        {
            string name = (host ?? string.Empty).Trim();

            // Drops a port, so "au.valvavelcloud.com:443" still matches the Australian host.
            int portSeparator = name.IndexOf(':');
            if (portSeparator >= 0)
            {
                name = name.Substring(0, portSeparator);
            }

            if (string.Equals(name, AustraliaHost, StringComparison.OrdinalIgnoreCase))
            {
                return "au";
            }

            if (string.Equals(name, StagingHost, StringComparison.OrdinalIgnoreCase))
            {
                return "staging";
            }

            return "eu";
        }
    }
}
