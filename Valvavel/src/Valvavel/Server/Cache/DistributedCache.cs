/*
 * Implements ICache over an external store whose primitives subclasses supply, in one of two modes
 * fixed at construction. Primitive, decimal and string types, and three named caches, are read and
 * written straight through the store. Other types are kept in a per-process dictionary stamped
 * with the time of Add. For them the store holds only flush dates: one for the whole cache under
 * the bare cache name and one per key. That lets ClearCache and Remove in one process invalidate
 * copies held by others. A single private lock serialises the public operations of one instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Valvavel.Server.Configuration;
using log4net;
using Newtonsoft.Json;
using System.Threading;

namespace Valvavel.Server.Cache
{
    public abstract class DistributedCache<T> : ICache<T>
    {
        protected static ILog log = LogManager.GetLogger(typeof(DistributedCache<T>));

        /// <summary>
        /// Set only for primitive, decimal and string types; it alone decides whether IncrementBy
        /// is allowed.
        /// </summary>
        protected bool isPrimitive;
        /// <summary>
        /// True whenever values live in the store rather than in CacheData; every public operation
        /// branches on isPrimitive || isDistributedData.
        /// </summary>
        protected bool isDistributedData;
        protected CacheNames CacheName;

        abstract protected string GetKey(string internalKey);
        abstract protected DateTime GetDateFromCache(string internalKey);
        abstract protected bool SetDateInCache(string internalKey, DateTime flushDate);

        abstract protected bool RemoveKey(string internalKey);
        abstract protected bool EmptyCache();
        abstract protected int IncrementCacheBy(string internalKey, int count);
        abstract protected T GetCacheValue(string internalKey);
        abstract protected bool SetCacheValue(string internalKey, T data);
        abstract public void RunInSerial(string key, Action action);

        private object Lock = new object();

        private IDictionary<string, ICacheWrapper<T>> CacheData = new Dictionary<string, ICacheWrapper<T>>();

        public DistributedCache(CacheNames CacheName)
        {
            this.CacheName = CacheName;

            if (typeof(T).IsPrimitive || typeof(T) == typeof(Decimal) || typeof(T) == typeof(String))
            {
                isPrimitive = true;

                isDistributedData = true;
            }

            // These three caches go to the store even for complex types, so every process sees the
            // same values for them.
            if (CacheName == CacheNames.LoggedInUserIds || CacheName == CacheNames.LoggedInUsers || CacheName == CacheNames.NhibernateSecondLevelCache)
            {
                isDistributedData = true;
            }
        }

        public T Get(string key)
        {
            string internalKey = GetKey(key);

            lock (Lock)
            {
                if (isPrimitive || isDistributedData)
                    return GetCacheValue(internalKey);
                else if (CacheData.ContainsKey(internalKey))
                {
                    ICacheWrapper<T> cd = CacheData[internalKey];

                    // Example of the local path: an entry added at 10:00, with a cache flush date
                    // of 09:00 and no per-key date (MinValue), passes both checks and is returned.
                    // If another process removed the key at 10:05, the per-key date is 10:05, the
                    // check fails, and the entry is dropped and default is returned.
                    DateTime flushDate = GetCacheFlushDate();

                    // The per-key date is read only when the cache-wide check passes, saving a
                    // store round trip for entries already invalid.
                    bool flushDateCheck = cd.TimeStamp > flushDate;
                    bool keyFlushDateCheck = false;
                    if (flushDateCheck)
                    {
                        DateTime dateInCache = GetFlushDate(internalKey);

                        keyFlushDateCheck = cd.TimeStamp > dateInCache;
                    }

                    if (flushDateCheck && keyFlushDateCheck)
                    {
                        return cd.Data;
                    }
                    else
                        CacheData.Remove(internalKey);
                }

                return default(T);
            }
        }

        /// <summary>
        /// Works only when T is string: a non-string value or a null or empty string yields
        /// default(S), otherwise the text is parsed as JSON.
        /// </summary>
        public S Get<S>(string key)
        {
            string value = Get(key) as string;
            if (String.IsNullOrEmpty(value))
                return default(S);
            return JsonConvert.DeserializeObject<S>(value);
        }

        /// <summary>
        /// In the store mode the value is read and then deleted with two separate calls. In the
        /// local mode the entry is removed even when stale, and its data is returned only if it
        /// passes the same flush-date checks as Get.
        /// </summary>
        public T GetAndRemove(string key)
        {
            string internalKey = GetKey(key);

            lock (Lock)
            {
                if (isPrimitive || isDistributedData)
                {
                    T data = GetCacheValue(internalKey);
                    RemoveKey(internalKey);
                    return data;
                }
                else if (CacheData.ContainsKey(internalKey))
                {
                    ICacheWrapper<T> cd = CacheData[internalKey];

                    DateTime flushDate = GetCacheFlushDate();

                    bool flushDateCheck = cd.TimeStamp > flushDate;
                    bool keyFlushDateCheck = false;
                    if (flushDateCheck)
                    {
                        DateTime dateInCache = GetFlushDate(internalKey);

                        keyFlushDateCheck = cd.TimeStamp > dateInCache;
                    }
                    CacheData.Remove(internalKey);
                    if (flushDateCheck && keyFlushDateCheck)
                    {
                        return cd.Data;
                    }
                }

                return default(T);
            }
        }

        public S GetAndRemove<S>(string key)
        {
            string value = GetAndRemove(key) as string;
            if (String.IsNullOrEmpty(value))
                return default(S);
            return JsonConvert.DeserializeObject<S>(value);
        }

        /// <summary>
        /// Returns the store's answer in the store mode; the local mode always returns true and
        /// replaces any existing entry with one stamped DateTime.Now.
        /// </summary>
        public bool Add(string key, T data)
        {
            string internalKey = GetKey(key);

            var inserted = false;
            lock (Lock)
            {
                if (isPrimitive || isDistributedData)
                {
                    inserted = SetCacheValue(internalKey, data);
                }
                else
                {
                    if (CacheData.ContainsKey(internalKey))
                        CacheData.Remove(internalKey);

                    CacheData.Add(internalKey, new CacheWrapperRaw<T>(DateTime.Now, data));
                    inserted = true;
                }
                return inserted;
            }

        }

        /// <summary>
        /// Stores the JSON text of data; the cast to T through object throws InvalidCastException
        /// unless T is string.
        /// </summary>
        public bool Add<S>(string key, S data)
        {
            T modifiedData = (T)(object)JsonConvert.SerializeObject(data);
            return Add(key, modifiedData);
        }

        /// <summary>
        /// CacheData is cleared in both modes. In the local mode nothing is deleted from the store;
        /// a new cache-wide flush date makes entries stamped earlier fail the check in every
        /// process. The result of EmptyCache is not used, so true is returned regardless.
        /// </summary>
        public bool ClearCache()
        {
            lock (Lock)
            {
                CacheData.Clear();

                if (isPrimitive || isDistributedData)
                {
                    log.Debug("Clearing distributed cache for " + CacheName);
                    EmptyCache();
                }
                else
                {
                    SetCacheFlushDate(DateTime.Now);
                }
                return true;
            }
        }


        public bool Remove(string key)
        {
            string internalKey = GetKey(key);

            lock (Lock)
            {
                if (isPrimitive || isDistributedData)
                {
                    RemoveKey(internalKey);
                }
                else
                {
                    CacheData.Remove(internalKey);
                    // Records a per-key flush date so copies of this key held by other processes
                    // become invalid, whether or not this process held the key locally.
                    SetFlushDate(internalKey, DateTime.Now);
                }

                return true;
            }

        }


        /// <summary>
        /// Only allowed when isPrimitive; the three forced-distributed caches with complex types
        /// get an exception here even though their values live in the store.
        /// </summary>
        public void IncrementBy(string key, int count)
        {
            string internalKey = GetKey(key);

            lock (Lock)
            {
                if (isPrimitive)
                {
                    IncrementCacheBy(internalKey, count);
                }
                else
                {
                    throw new Exception("Can´t increment on complex type");
                }
            }
        }

        private DateTime GetFlushDate(string internalKey)
        {
            return GetDateFromCache(internalKey);
        }
        /// <summary>
        /// The cache-wide date is kept under the bare cache name, which GetKey does not transform,
        /// while per-key dates use the mapped key.
        /// </summary>
        private DateTime GetCacheFlushDate()
        {
            return GetDateFromCache(CacheName.ToString());
        }

        private bool SetFlushDate(string internalKey, DateTime flushDate)
        {
            return SetDateInCache(internalKey, flushDate);
        }

        private bool SetCacheFlushDate(DateTime flushDate)
        {
            return SetDateInCache(CacheName.ToString(), flushDate);
        }

        private interface ICacheWrapper<T1>        
        {
            DateTime TimeStamp { get; set; }
            T1 Data { get; }
        }

        class CacheWrapperRaw<T1> : ICacheWrapper<T1>
        {
            public CacheWrapperRaw(DateTime timestamp, T1 data)
            {
                TimeStamp = timestamp;
                Data = data;
            }

            public DateTime TimeStamp { set; get; }
            public T1 Data { set; get; }
        }


    }
}
