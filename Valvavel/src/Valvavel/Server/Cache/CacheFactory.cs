/*
 * Picks the ICache backend for a named cache from a provider string, by default the configured
 * CacheProvider; every overload ends in the string-based one.
 */
using System.Collections.Concurrent;
using Valvavel.Server.Configuration;

namespace Valvavel.Server.Cache
{
    public class CacheFactory
    {
        public static ICache<T> CreateCache<T>(CacheNames cacheName)
        {
            return CreateCache<T>(cacheName, ServerConfiguration.Instance.CacheSettings.CacheProvider);
        }

        public static ICache<T> CreateCache<T>(CacheNames cacheName, string cacheProvider)
        {
            // Matching is exact and case-sensitive: "disk" or "file" selects files, and any other
            // value, including "local" or null, selects the in-process dictionary.
            if (cacheProvider == "redis")
            {
                return new RedisCache<T>(cacheName);
            }
            else if (cacheProvider == "disk" || cacheProvider == "file")
            {
                return new FileCache<T>(cacheName);
            }
            return new LocalDictionaryCache<T>(cacheName);
        }

        public static ICache<T> CreateCache<T>(CacheNames cacheName, bool forceLocal)
        {
            return forceLocal ? CreateCache<T>(cacheName, "local") : CreateCache<T>(cacheName, ServerConfiguration.Instance.CacheSettings.CacheProvider);
        }
    }
}
