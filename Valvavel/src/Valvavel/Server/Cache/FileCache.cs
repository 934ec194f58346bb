/*
 * Backs DistributedCache with one text file per key, holding the value as JSON, in a per-cache
 * folder under the Www storage folder. Only reading, writing and deleting a value are supported;
 * the flush-date, empty, increment and serial operations throw NotSupportedException. In the local
 * mode, a Get of a held key, any Remove and any ClearCache therefore throw. In the store mode,
 * ClearCache, IncrementBy and RunInSerial throw.
 */
using System;
using System.Collections.Concurrent;
using Valvavel.Server.Configuration;
using log4net;
using Newtonsoft.Json;
using System.IO;
using System.Text;
using Valvavel.Utils;
using System.Runtime.CompilerServices;

namespace Valvavel.Server.Cache
{
    public class FileCache<T> : DistributedCache<T>
    {
        protected static new ILog log = LogManager.GetLogger(typeof(FileCache<T>));

        DirectoryInfo cacheFolder;

        public FileCache(CacheNames CacheName)
            : base(CacheName)
        {
            CreateFolder();
        }

        private void CreateFolder()
        {
            try
            {
                // The folder is Www/cache/<lower-cased cache name>, so Client gives a folder named
                // client; Create does nothing if it already exists.
                cacheFolder = new DirectoryInfo(Path.Combine(ServerConfiguration.Instance.StorageSettings.GetFolder(FOLDERS.Www).FullName, "cache", CacheName.ToString().ToLower()));
                cacheFolder.Create();
            }
            catch (Exception ex)
            {
                // Failure is only logged; if building the path itself failed, cacheFolder stays
                // null and every later file access throws.
                log.Warn("Failed to create cache folder: " + ex);
            }
        }

        /// <summary>
        /// A missing file counts as removed and returns true; I/O errors are logged and rethrown.
        /// </summary>
        protected override bool RemoveKey(string key)
        {
            FileInfo cacheFile = null;
            try
            {
                cacheFile = GetCacheFile(key);
                if (cacheFile.Exists)
                {
                    cacheFile.Delete();
                }
                return true;
            }
            catch (Exception ex)
            {
                log.Debug("Faield to delete cache file: " + cacheFile + " with exception " + ex);
                throw;
            }
        }

        private FileInfo GetCacheFile(string key)
        {
            return new FileInfo(System.IO.Path.Combine(cacheFolder.FullName, key));
        }

        protected override bool EmptyCache()
        {
            throw new NotSupportedException();
        }

        protected override int IncrementCacheBy(string key, int count)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// No file gives default(T); otherwise the whole file is parsed as JSON into T.
        /// </summary>
        protected override T GetCacheValue(string key)
        {
            string jsonData = null;
            FileInfo cacheFile = null;
            try
            {
                cacheFile = GetCacheFile(key);
                if (cacheFile.Exists)
                {
                    jsonData = File.ReadAllText(cacheFile.FullName);
                }
            }
            catch (Exception ex)
            {
                log.Debug("Faield to delete cache file: " + cacheFile + " with exception " + ex);
                throw;
            }

            if (jsonData == null)
            {
                return default(T);
            }

            return JsonConvert.DeserializeObject<T>(jsonData);
        }

        protected override bool SetCacheValue(string key, T data)
        {
            FileInfo cacheFile = null;
            try
            {
                var strData = JsonConvert.SerializeObject(data);
                cacheFile = GetCacheFile(key);
                // Overwrites any earlier file for the key in full, as UTF-8.
                File.WriteAllText(cacheFile.FullName, strData, System.Text.Encoding.UTF8);

                return true;
            }
            catch (Exception ex)
            {
                log.Debug("Faield to delete cache file: " + cacheFile + " with exception " + ex);
                throw;
            }
        }

        /// <summary>
        /// Keys need no prefix because each cache name has its own folder; they must be valid file
        /// names.
        /// </summary>
        protected override string GetKey(string key)
        {
            return key;
        }

        protected override DateTime GetDateFromCache(string key)
        {
            throw new NotSupportedException();
        }

        protected override bool SetDateInCache(string key, DateTime flushDate)
        {
            throw new NotSupportedException();
        }

        public override void RunInSerial(string key, Action action)
        {
            throw new NotSupportedException();
        }
    }
}
