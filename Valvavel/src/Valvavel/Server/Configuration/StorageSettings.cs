/*
 * Holds the server's storage settings under the Storage category: folder names, media storage
 * options, thumbnail paths and cleanup timings. Stored folder values may be relative or rooted.
 * GetFolder turns one of them into a directory under Running, creates it on disk, and caches the
 * result per FOLDERS value. The thumbnail, sites, playlist and templates paths are not stored but
 * computed from Www and fixed sub-paths; their setters discard input and JsonIgnore keeps them out
 * of serialization. Time values that fail to parse fall back to their defaults.
 */
using Newtonsoft.Json;
using AldeVel.Models.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Valvavel.Server.Configuration
{
    public class StorageSettings : TypedSettings
    {
        #region Directory Properties

        /// <summary>
        /// These sub-paths are joined onto Www by the computed path properties below. The thumbnail
        /// ones nest under a shared thumbnails folder, for example thumbnails\screenlayout with the
        /// platform separator.
        /// </summary>
        private static string Directory_Sites = "sites";

        private static string Directory_Templates = "templates";

        private static string Directory_Playlist = "playlist";

        private static string Directory_ScreenLayoutThumbnails = Path.Combine("thumbnails", "screenlayout");

        private static string Directory_ScreenLayoutThemeThumbnails = Path.Combine("thumbnails", "screenlayouttheme");

        private static string Directory_SiteThemeThumbnails = Path.Combine("thumbnails", "sitetheme");

        private static string Directory_LayerThumbnails = Path.Combine("thumbnails", "layer");

        private static string Directory_PlayerThumbnails = Path.Combine("thumbnails", "player");

        private static string Directory_ScreenThumbnails = Path.Combine("thumbnails", "screen");

        private static string Directory_MediaThumbnails = Path.Combine("thumbnails", "media");

        private static string Directory_BookingThumbnails = Path.Combine("thumbnails", "booking");

        private static string Directory_FeedThumbnails = Path.Combine("thumbnails", "feed");

        #endregion Directory Properties

        /// <summary>
        /// Cache for GetFolder. Entries are never removed, so if a folder setting changes later, it
        /// still resolves to the first directory for the life of this instance.
        /// </summary>
        private System.Collections.Concurrent.ConcurrentDictionary<FOLDERS, DirectoryInfo> resolvedFolders = new System.Collections.Concurrent.ConcurrentDictionary<FOLDERS, DirectoryInfo>();

        public StorageSettings()
        { }

        public string CategoryName => "Storage";

        public string Log
        {
            get
            {
                // Default logs. GetFolder resolves it against Running and creates it.
                return Settings.GetValue("Log", CategoryName, "logs".ToString());
            }
            set
            {
                Settings.SetValue("Log", value.ToString(), CategoryName, "string");
            }
        }

        public string PlayerLogs
        {
            get
            {
                var folder = Settings.GetValue("PlayerLogs", CategoryName, "players".ToString());
                // A rooted value is returned as is. A relative one goes inside the resolved Log
                // folder: players under a Running of C:\srv gives C:\srv\logs\players. Only the
                // Log folder is created on the way; this one is not.
                if (Path.IsPathRooted(folder)) return folder;
                return Path.Combine(GetFolder(FOLDERS.Log).FullName, folder);
            }
            set
            {
                Settings.SetValue("PlayerLogs", value.ToString(), CategoryName, "string");
            }
        }

        public string PlayerPackages
        {
            get
            {
                // Default empty; it is returned as stored and not resolved against any folder.
                return Settings.GetValue("PlayerPackages", CategoryName, "");
            }
            set
            {
                Settings.SetValue("PlayerPackages", value.ToString(), CategoryName, "string");
            }
        }

        public string Temp
        {
            get
            {
                return Settings.GetValue("Temp", CategoryName, "temp".ToString());
            }
            set
            {
                Settings.SetValue("Temp", value.ToString(), CategoryName, "string");
            }
        }

        [JsonIgnore]
        public string Configuration => "config";

        /// <summary>
        /// Same directory as Running.
        /// </summary>
        public string Plugins => Running;

        public string Www
        {
            get
            {
                return Settings.GetValue("Www", CategoryName, "www".ToString());
            }
            set
            {
                Settings.SetValue("Www", value.ToString(), CategoryName, "string");
            }
        }

        [JsonIgnore]
        public string Sites
        {
            get
            {
                // Www may be relative, so the result can be relative too, for example www\sites;
                // nothing here resolves it against Running.
                return Path.Combine(Www, Directory_Sites);
            }
            set
            { }
        }

        [JsonIgnore]
        public string Playlist
        {
            get
            {
                return Path.Combine(Www, Directory_Playlist);
            }
            set
            { }
        }

        [JsonIgnore]
        public string Templates
        {
            get
            {
                return Path.Combine(Www, Directory_Templates);
            }
            set
            { }
        }

        public string Tools
        {
            get
            {
                return Settings.GetValue("Tools", CategoryName, "tools".ToString());
            }
            set
            {
                Settings.SetValue("Tools", value.ToString(), CategoryName, "string");
            }
        }

        [JsonIgnore]
        public string Running => ServerConfiguration.RunningDir;

        public DirectoryInfo GetFolder(FOLDERS folder)
        {
            // Double-checked lookup: the outer check skips the lock on the common cached path. The
            // inner check stops two threads from both resolving the same key.
            if (!resolvedFolders.ContainsKey(folder))
            {
                lock (resolvedFolders)
                {
                    if (!resolvedFolders.ContainsKey(folder))
                    {
                        // The enum name must match a public string property of StorageSettings.
                        // Otherwise pInfo is null and the next line throws, or the cast fails.
                        var propName = folder.ToString();
                        PropertyInfo pInfo = typeof(StorageSettings).GetProperty(propName);
                        var val = (string)pInfo.GetValue(this, null);
                        // CreateDir makes the folder on disk before it is cached, so the
                        // DirectoryInfo existed at the time it was cached.
                        resolvedFolders.TryAdd(folder, new DirectoryInfo(CreateDir(Running, val)));
                    }
                }
            }
            return resolvedFolders[folder];
        }

        /// <summary>
        /// A rooted sDir ignores wDir; a relative one is joined to it. The directory is created if
        /// missing, and its absolute path is returned. Example: wDir C:\srv and sDir temp give
        /// C:\srv\temp.
        /// </summary>
        private string CreateDir(string wDir, string sDir)
        {
            DirectoryInfo dirinfo = null;
            if (Path.IsPathRooted(sDir))
            {
                dirinfo = new DirectoryInfo(sDir);
            }
            else
            {
                dirinfo = new DirectoryInfo(Path.Combine(wDir, sDir));
            }
            if (!dirinfo.Exists)
            {
                dirinfo.Create();
            }
            return dirinfo.FullName;
        }

        public string MediaStorageType
        {
            get
            {
                // Default local, read with the mediastoragetype type.
                return Settings.GetValue("MediaStorageType", CategoryName, "local".ToString(), "mediastoragetype", false);
            }
            set
            {
                Settings.SetValue("MediaStorageType", value.ToString(), CategoryName, "mediastoragetype");
            }
        }

        public string AzureConnectionString
        {
            get
            {
                return Settings.GetValue("AzureConnectionString", CategoryName, "DefaultEndpointsProtocol=https;AccountName=[AccountName];AccountKey=[AccountKey]".ToString());
            }
            set
            {
                Settings.SetValue("AzureConnectionString", value.ToString(), CategoryName, "string");
            }
        }

        public string AzureMediaContainer
        {
            get
            {
                return Settings.GetValue("AzureMediaContainer", CategoryName, "local".ToString());
            }
            set
            {
                Settings.SetValue("AzureMediaContainer", value.ToString(), CategoryName, "string");
            }
        }

        public bool PublishWidgetsOnAzure
        {
            get
            {
                return bool.Parse(Settings.GetValue("PublishWidgetsOnAzure", CategoryName, true.ToString(), "bool", false));
            }
            set
            {
                Settings.SetValue("PublishWidgetsOnAzure", value.ToString(), CategoryName, "bool");
            }
        }

        public bool LocalMediaRewriteToAzureEnabled
        {
            get
            {
                return bool.Parse(Settings.GetValue("LocalMediaRewriteToAzureEnabled", CategoryName, false.ToString(), "bool", false));
            }
            set
            {
                Settings.SetValue("LocalMediaRewriteToAzureEnabled", value.ToString(), CategoryName, "bool");
            }
        }

        public int FreeSpaceThreshold
        {
            get
            {
                // Default 5. Text that int.Parse rejects throws FormatException, with no fallback.
                return int.Parse(Settings.GetValue("FreeSpaceThreshold", CategoryName, 5.ToString(), "int", false));
            }
            set
            {
                Settings.SetValue("FreeSpaceThreshold", value.ToString(), CategoryName, "int");
            }
        }

        public int DownloadThreadCount
        {
            get
            {
                // Default 4. Returned as parsed, with no check that it is positive.
                return int.Parse(Settings.GetValue("DownloadThreadCount", CategoryName, 4.ToString(), "int", false));
            }
            set
            {
                Settings.SetValue("DownloadThreadCount", value.ToString(), CategoryName, "int");
            }
        }

        [JsonIgnore]
        public string ScreenLayoutThumbnails
        {
            get
            {
                // With the default Www this is www\thumbnails\screenlayout. The other thumbnail
                // properties below follow the same pattern with their own sub-path.
                return Path.Combine(Www, Directory_ScreenLayoutThumbnails);
            }
            // Assignments are dropped here and in the other thumbnail setters.
            set
            { }
        }

        [JsonIgnore]
        public string SiteThemeThumbnails
        {
            get
            {
                return Path.Combine(Www, Directory_SiteThemeThumbnails);
            }
            set
            { }
        }

        [JsonIgnore]
        public string ScreenLayoutThemeThumbnails
        {
            get
            {
                return Path.Combine(Www, Directory_ScreenLayoutThemeThumbnails);
            }
            set
            { }
        }

        [JsonIgnore]
        public string LayerThumbnails
        {
            get
            {
                return Path.Combine(Www, Directory_LayerThumbnails);
            }
            set
            { }
        }

        [JsonIgnore]
        public string BookingThumbnails
        {
            get
            {
                return Path.Combine(Www, Directory_BookingThumbnails);
            }
            set
            { }
        }

        [JsonIgnore]
        public string FeedThumbnails
        {
            get
            {
                return Path.Combine(Www, Directory_FeedThumbnails);
            }
            set
            { }
        }

        [JsonIgnore]
        public string ScreenThumbnails
        {
            get
            {
                return Path.Combine(Www, Directory_ScreenThumbnails);
            }
            set
            { }
        }

        [JsonIgnore]
        public string MediaThumbnails
        {
            get
            {
                return Path.Combine(Www, Directory_MediaThumbnails);
            }
            set
            { }
        }

        [JsonIgnore]
        public string PlayerThumbnails
        {
            get
            {
                return Path.Combine(Www, Directory_PlayerThumbnails);
            }
            set
            { }
        }

        public string Resources
        {
            get
            {
                // Default resources, a plain relative name like the other folder settings.
                return Settings.GetValue("Resources", CategoryName, "resources".ToString());
            }
            set
            {
                Settings.SetValue("Resources", value.ToString(), CategoryName, "string");
            }
        }

        public bool EnableThumbnails
        {
            get
            {
                // No fallback: text that bool.Parse rejects throws FormatException.
                return bool.Parse(Settings.GetValue("EnableThumbnails", CategoryName, true.ToString(), "bool", false));
            }
            set
            {
                Settings.SetValue("EnableThumbnails", value.ToString(), CategoryName, "bool");
            }
        }

        public TimeSpan MediaFolderCleanInterval
        {
            get
            {
                try
                {
                    // Default 12 hours. Bad text falls back without rewriting the store.
                    return TimeSpan.Parse(Settings.GetValue("MediaFolderCleanInterval", CategoryName, new TimeSpan(12, 0, 0).ToString(), "timespan", false));
                }
                catch
                {
                    return new TimeSpan(12, 0, 0);
                }
            }
            set
            {
                Settings.SetValue("MediaFolderCleanInterval", value.ToString(), CategoryName, "timespan");
            }
        }

        public TimeSpan TempFilesKeepTime
        {
            get
            {
                try
                {
                    // Default 6 hours; bad text falls back the same way.
                    return TimeSpan.Parse(Settings.GetValue("TempFilesKeepTime", CategoryName, new TimeSpan(6, 0, 0).ToString(), "timespan", false));
                }
                catch
                {
                    return new TimeSpan(6, 0, 0);
                }
            }
            set
            {
                Settings.SetValue("TempFilesKeepTime", value.ToString(), CategoryName, "timespan");
            }
        }

        public TimeSpan TempFolderCleanInterval
        {
            get
            {
                try
                {
                    // Default 2 hours; bad text falls back the same way.
                    return TimeSpan.Parse(Settings.GetValue("TempFolderCleanInterval", CategoryName, new TimeSpan(2, 0, 0).ToString(), "timespan", false));
                }
                catch
                {
                    return new TimeSpan(2, 0, 0);
                }
            }
            set
            {
                Settings.SetValue("TempFolderCleanInterval", value.ToString(), CategoryName, "timespan");
            }
        }

        public TimeSpan FileKeepTime
        {
            get
            {
                try
                {
                    // TimeSpan(7, 0, 0, 0) is seven days, since the four-argument form starts with
                    // days.
                    return TimeSpan.Parse(Settings.GetValue("FileKeepTime", CategoryName, new TimeSpan(7, 0, 0, 0).ToString(), "timespan", false));
                }
                catch
                {
                    return new TimeSpan(7, 0, 0, 0);
                }
            }
            set
            {
                Settings.SetValue("FileKeepTime", value.ToString(), CategoryName, "timespan");
            }
        }

        public TimeSpan DownloadRetryTimeout
        {
            get
            {
                try
                {
                    // Default 30 seconds; bad text falls back the same way.
                    return TimeSpan.Parse(Settings.GetValue("DownloadRetryTimeout", CategoryName, new TimeSpan(0, 0, 30).ToString(), "timespan", false));
                }
                catch
                {
                    return new TimeSpan(0, 0, 30);
                }
            }
            set
            {
                Settings.SetValue("DownloadRetryTimeout", value.ToString(), CategoryName, "timespan");
            }
        }
    }
}
