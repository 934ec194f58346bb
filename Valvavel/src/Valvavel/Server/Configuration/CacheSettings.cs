/*
 * Groups the cache provider names and Redis connection options under the "Cache" category, held as
 * plain public fields rather than through the Settings store accessors.
 */
using Valvavel.Server.Configuration;
using AldeVel.Models.Settings;

namespace Valvavel.Server.Configuration
{
    public class CacheSettings : TypedSettings
    {
        public string OutputRoleCacheProvider;
        public string CacheProvider;
        public string RedisPassword;
        public string RedisHost;
        public int RedisPort;
        public bool RedisUseSsl;

        public CacheSettings()
        {

        }

        public string CategoryName
        {
            get { return "Cache"; }
        }
    }
}
