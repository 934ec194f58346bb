/*
 * Lists the named caches and the operation set each cache backend implements; the typed S
 * overloads exchange JSON text through a string-typed cache.
 */
using System;

namespace Valvavel.Server.Cache
{
    /// <summary>
    /// RedisCache uses each member's numeric value as its database index, so inserting or
    /// reordering members moves caches to other databases.
    /// </summary>
    public enum CacheNames
    {
        SignalR,
        Identifier,
        PlayerLastSeen,
        ServiceLastSeen,
        LoggedInUsers,
        LoggedInUserIds,
        SmartContext,
        SignalRClientId,
        PluginToPlayerIdentifier,
        PlayerPlaylistCache,
        CompiledPolices,
        ConnectedServices,
        MediaTypes,
        CronCache,
        NhibernateSecondLevelCache,
        Client,
        UrlCache
    }

    public interface ICache<T>
    {
        T Get(string key);
        S Get<S>(string key);
        T GetAndRemove(string key);
        S GetAndRemove<S>(string key);
        bool Add(string key, T data);
        bool Add<S>(string key, S data);
        bool ClearCache();
        bool Remove(string key);
        void IncrementBy(string key, int count);
        void RunInSerial(string key, Action action);
    }
}
