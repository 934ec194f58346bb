/*
 * Keeps a named cache in memory only, as a dictionary guarded by one lock per instance, with no
 * expiry and nothing shared between processes. CacheFactory returns it for any provider other than
 * redis, disk or file.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Valvavel.Server.Configuration;
using log4net;
using Newtonsoft.Json;

namespace Valvavel.Server.Cache
{
    public class LocalDictionaryCache<T> : ICache<T>
    {
        protected static ILog log = LogManager.GetLogger(typeof(LocalDictionaryCache<T>));

        CacheNames CacheName;

        private object Lock = new object();

        private IDictionary<string, ICacheWrapper<T>> CacheData = new Dictionary<string, ICacheWrapper<T>>();

        public LocalDictionaryCache(CacheNames CacheName)
        {
            log.Info("Creating local cache for " + CacheName);
            this.CacheName = CacheName;
        }

        /// <summary>
        /// A missing key yields default(T); the lock covers only the lookup.
        /// </summary>
        public T Get(string key)
        {
            lock (Lock)
            {
                if (CacheData.ContainsKey(key))
                    return CacheData[key].Data;
            }

            return default(T);
        }

        /// <summary>
        /// Meaningful only when T is string: other values, null and empty strings all yield
        /// default(S), otherwise the text is JSON-parsed.
        /// </summary>
        public S Get<S>(string key)
        {
            string value = Get(key) as string;
            if (String.IsNullOrEmpty(value))
                return default(S);
            return JsonConvert.DeserializeObject<S>(value);
        }

        public T GetAndRemove(string key)
        {
            lock (Lock)
            {
                if (CacheData.ContainsKey(key))
                {
                    T result = CacheData[key].Data;
                    CacheData.Remove(key);
                    return result;
                }
            }

            return default(T);
        }

        public S GetAndRemove<S>(string key)
        {
            string value = GetAndRemove(key) as string;
            if (String.IsNullOrEmpty(value))
                return default(S);
            return JsonConvert.DeserializeObject<S>(value);
        }

        /// <summary>
        /// A duplicate key replaces the old value; the result is always true.
        /// </summary>
        public bool Add(string key, T data)
        {
            lock (Lock)
            {
                if (CacheData.ContainsKey(key))
                    CacheData.Remove(key);

                CacheData.Add(key, new CacheWrapperRaw<T>(data));
            }

            return true;
        }

        /// <summary>
        /// The cast of the JSON text to T throws InvalidCastException unless T is string.
        /// </summary>
        public bool Add<S>(string key, S data)
        {
            T modifiedData = (T)(object)JsonConvert.SerializeObject(data);
            return Add(key, modifiedData);
        }

        public bool ClearCache()
        {
            lock (Lock)
            {
                CacheData.Clear();
            }

            return true;
        }


        /// <summary>
        /// Removing a missing key is a no-op and still returns true.
        /// </summary>
        public bool Remove(string key)
        {
            lock (Lock)
            {
                if (CacheData.ContainsKey(key))
                    CacheData.Remove(key);
            }

            return true;
        }


        public void IncrementBy(string key, int count)
        {
            lock (Lock)
            {
                //This is a special case...this specific int counter is used everywhere...we should replace it with a decorated datatype, but then that datatype should be supported everywhere.
                if (CacheData.ContainsKey(key))
                {
                    // Requires T to be int, since the casts through object throw
                    // InvalidCastException otherwise. Example: IncrementBy(k, 5) on a missing key
                    // stores 5, then IncrementBy(k, 3) reads 5 and stores 8.
                    int currentValue = (int)(object)CacheData[key].Data;
                    currentValue += count;
                    CacheData[key].Data = (T)(object)currentValue;
                }
                else
                {
                    // A missing key starts from count, as if its value were zero.
                    CacheData.Add(key, new CacheWrapperRaw<T>((T)(object)count));
                }
            }
        }

        /// <summary>
        /// Runs the action at once on the calling thread with no locking, so callers are not
        /// serialised against other threads.
        /// </summary>
        public void RunInSerial(string key, Action action)
        {
            action();
        }

        private interface ICacheWrapper<T1>
        {
            T1 Data { get; set; }
        }

        class CacheWrapperRaw<T1> : ICacheWrapper<T1>
        {
            public CacheWrapperRaw(T1 data)
            {
                Data = data;

            }
            public T1 Data { set; get; }
        }


    }
}
