/*
 * Backs DistributedCache with Redis through StackExchange.Redis, using one logical database per
 * cache name and keys prefixed with the cache name. Values are stored as JSON strings and flush
 * dates as tick counts. Each operation that catches RedisConnectionException reconnects and
 * rethrows, so the failing call still fails and later calls use the new connection. RunInSerial
 * uses a Redis lock key so callers in different processes do not run the action at once.
 */
using System;
using System.Collections.Concurrent;
using Valvavel.Server.Configuration;
using log4net;
using Newtonsoft.Json;
using System.Threading;
using StackExchange.Redis;
using System.Linq;

namespace Valvavel.Server.Cache
{
    public class RedisCache<T> : DistributedCache<T>
    {
        protected static new ILog log = LogManager.GetLogger(typeof(RedisCache<T>));

        ConnectionMultiplexer connection;
        IDatabase cache;
        int dbIndex;

        public RedisCache(CacheNames CacheName) : base(CacheName)
        {
            // The enum's numeric value picks the database, e.g. Client is 15 and UrlCache is 16.
            dbIndex = (int)CacheName;
            ConnectToRedis();
        }

        private void ConnectToRedis()
        {
            try
            {
                ConfigurationOptions options = new ConfigurationOptions();
                // AllowAdmin is needed by EmptyCache, which runs FLUSHDB through the server API.
                options.AllowAdmin = true;
                // With AbortOnConnectFail off, Connect returns even when the server is unreachable
                // and keeps retrying in the background.
                options.AbortOnConnectFail = false;
                options.EndPoints.Add(ServerConfiguration.Instance.CacheSettings.RedisHost + ":" + ServerConfiguration.Instance.CacheSettings.RedisPort);
                options.Ssl = ServerConfiguration.Instance.CacheSettings.RedisUseSsl;
                options.ConnectTimeout = 10000; //Big number, so no errors on slow connections
                options.SyncTimeout = 6000; //Big number, so no errors on slow connections
                options.ResponseTimeout = 6000; //Big number, so no errors on slow connections

                if (!String.IsNullOrWhiteSpace(ServerConfiguration.Instance.CacheSettings.RedisPassword))
                {
                    options.Password = ServerConfiguration.Instance.CacheSettings.RedisPassword;
                }

                // If anything here throws, the error is only logged and connection and cache keep
                // their previous values, null on the first attempt.
                connection = ConnectionMultiplexer.Connect(options);
                log.Info("Created client connection for redis for cache " + CacheName + " with database index " + dbIndex);
                cache = connection.GetDatabase(dbIndex);
            }
            catch (Exception ex)
            {
                log.Warn("Failed to connect to redis with error: " + ex);
            }
        }

        private bool reconnecting = false;
        private object reconnectLock = new object();
        /// <summary>
        /// Threads that see a reconnect under way wait 200 ms and return without reconnecting; the
        /// rest take the lock in turn, drop the old connection and connect afresh.
        /// </summary>
        private void ReconnectToRedis()
        {
            //Check to just delay for other threads before continue
            if (reconnecting)
            {
                Thread.Sleep(200);
                return;
            }

            lock (reconnectLock)
            {
                log.Info("Reconnecting to redis cache...");
                reconnecting = true;
                try
                {
                    //close current connection
                    if (connection != null)
                    {
                        log.Info("Stopping current redis connection.");
                        // The old connection is disposed, connected or not, so its sockets and
                        // threads do not pile up.
                        connection.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    log.Warn("Failed to close connection to redis (before reconnecting) with error: " + ex);
                }

                ConnectToRedis();
                reconnecting = false;
            }
        }

        protected override bool RemoveKey(string key)
        {
            try
            {
                return cache.KeyDelete(key);
            }
            catch (RedisConnectionException ex)
            {
                log.Warn("Redis connection failed, will reconnect.");
                log.Debug(ex);
                ReconnectToRedis();
                throw;
            }
        }

        protected override bool EmptyCache()
        {
            // FLUSHDB on this cache's database deletes every key there, including flush dates and
            // codelock_ keys, and has no reconnect handling.
            connection.GetServer(ServerConfiguration.Instance.CacheSettings.RedisHost + ":" + ServerConfiguration.Instance.CacheSettings.RedisPort).FlushDatabase(dbIndex);
            return true;
        }

        protected override int IncrementCacheBy(string key, int count)
        {
            try
            {
                // INCRBY treats a missing key as 0, so count 5 on a missing key returns 5; the
                // 64-bit result is cast to int. The stored plain number reads back through
                // GetCacheValue as JSON, so "5" parses to 5.
                return (int)cache.StringIncrement(key, count);
            }
            catch (RedisConnectionException ex)
            {
                log.Warn("Redis connection failed, will reconnect.");
                log.Debug(ex);
                ReconnectToRedis();
                throw;
            }
        }

        protected override T GetCacheValue(string key)
        {
            string value;
            try
            {
                value = cache.StringGet(key);
            }
            catch (RedisConnectionException ex)
            {
                log.Warn("Redis connection failed, will reconnect.");
                log.Debug(ex);
                ReconnectToRedis();
                throw;
            }

            // A missing key comes back as a null RedisValue, which converts to a null string and
            // gives default(T).
            if (value == null)
            {
                return default(T);
            }

            return JsonConvert.DeserializeObject<T>(value);
        }

        protected override bool SetCacheValue(string key, T data)
        {
            // Only timeouts are retried: tryCount goes from 3 to 2 and from 2 to 1 with an 800 ms
            // pause each time, and the third timeout is rethrown, so there are at most three
            // attempts. A connection failure reconnects and rethrows without retrying.
            int tryCount = 3;

            string value;
            bool result;

            do
            {
                value = JsonConvert.SerializeObject(data);
                try
                {
                    result = cache.StringSet(key, value);
                }
                catch (RedisConnectionException ex)
                {
                    log.Warn("Redis connection failed, will reconnect.");
                    log.Debug(ex);
                    ReconnectToRedis();
                    throw;
                }
                catch (TimeoutException)
                {
                    tryCount--;
                    if(tryCount <= 0)
                    {
                        throw;
                    }

                    log.Debug("Redis timeout, will retry");
                    Thread.Sleep(800);
                    continue;
                }
                break;
            }
            while (true);
            

            return result;
        }

        /// <summary>
        /// Example: cache Client and key abc give Client.abc. The cache-wide flush date is stored
        /// under the bare name Client, which differs from every prefixed key.
        /// </summary>
        protected override string GetKey(string key)
        {
            return CacheName + "." + key;
        }

        protected override DateTime GetDateFromCache(string key)
        {
            try
            {
                string data = cache.StringGet(key);
                // A missing date becomes MinValue, so any entry timestamp passes that check; text
                // that is not a tick count makes long.Parse throw, which is logged and rethrown.
                if (data != null)
                    return new DateTime(long.Parse(data));
                return DateTime.MinValue;
            }
            catch (RedisConnectionException ex)
            {
                log.Warn("Redis connection failed, will reconnect.");
                log.Debug(ex);
                ReconnectToRedis();
                throw;
            }
            catch (Exception ex)
            {
                log.Debug("Failed to get date from cache with error: " + ex);
                throw;
            }
        }

        protected override bool SetDateInCache(string key, DateTime flushDate)
        {
            try
            {
                // Stores only the tick count, so the DateTime kind is not kept; GetDateFromCache
                // rebuilds the value from the ticks alone.
                return cache.StringSet(key, flushDate.Ticks);
            }
            catch (RedisConnectionException ex)
            {
                log.Warn("Redis connection failed, will reconnect.");
                log.Debug(ex);
                ReconnectToRedis();
                throw;
            }
            catch (Exception ex)
            {
                log.Debug("Failed to set date in cache with error: " + ex);
                throw;
            }
        }

        public override void RunInSerial(string key, Action action)
        {
            // Every call for the same key locks the same Redis key; a new GUID is the lock value,
            // so only the holder releases it.
            string lockKey = "codelock_" + key;
            string lockValue = Guid.NewGuid().ToString();

            // The lock expires after 30 seconds even if the action is still running. When another
            // holder has the key, LockTake fails at once and the method returns without running
            // the action.
            if (cache.LockTake(lockKey, lockValue, new TimeSpan(0, 0, 30)))
            {
                try
                {
                    action();
                }
                finally
                {
                    cache.LockRelease(lockKey, lockValue);
                }
            }
        }

    }
}
