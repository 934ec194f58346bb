/*
 * Holds the server's storage settings: folder paths, media storage options, cleanup thresholds and
 * cleanup intervals, all under the "Storage" category of the inherited Settings store. Stored
 * paths may be absolute or relative. Www-based paths such as Sites and the thumbnail folders are
 * derived on each read and are not stored; their setters discard the value. GetFolder turns a
 * FOLDERS value into a real directory. It reads the property with the same name by reflection,
 * resolves that path against Running, creates the directory if needed and caches the result for
 * this instance. PlayerLogs depends on that cache through the Log folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using AldeVel.Models.Settings;
using Valvavel.Utils;

namespace SolreVan.Configuration
{
    public class StorageSettings : TypedSettings
    {
        /// <summary>
        /// Subfolder names appended to Www by the derived path properties. Path.Combine puts in the
        /// platform's separator, so for example the screen layout thumbnails resolve to
        /// www/thumbnails/screenlayout on Linux.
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

        public StorageSettings()
        {
        }

        /// <summary>
        /// Cache for GetFolder, one DirectoryInfo per FOLDERS value. Entries are never removed, so
        /// a setting changed after its first resolution has no effect on GetFolder for this
        /// instance.
        /// </summary>
        private System.Collections.Concurrent.ConcurrentDictionary<FOLDERS, DirectoryInfo> resolvedFolders = new System.Collections.Concurrent.ConcurrentDictionary<FOLDERS, DirectoryInfo>();

        public string CategoryName => "Storage";

        public string Log
        {
            get { return Settings.GetValue("Log", CategoryName, "logs", "string"); }
            set { Settings.SetValue("Log", value.ToString(), CategoryName, "string"); }
        }

        public string PlayerLogs
        {
            get
            {
                // A rooted stored value is returned unchanged, and the Log folder is not touched.
                var val = Settings.GetValue("PlayerLogs", CategoryName, "players", "string");
                if (Path.IsPathRooted(val))
                {
                    return val;
                }

                // A relative value is placed under the resolved Log folder. With Running at
                // /srv/app and the defaults, this gives /srv/app/logs/players. Resolving Log
                // creates that folder and caches it as a side effect, but the players subfolder
                // itself is not created here.
                return Path.Combine(GetFolder(FOLDERS.Log).FullName, val);
            }
            set { Settings.SetValue("PlayerLogs", value.ToString(), CategoryName, "string"); }
        }

        public string PlayerPackages
        {
            // The fallback is an empty string, so callers get "" rather than a path when nothing
            // is stored.
            get { return Settings.GetValue("PlayerPackages", CategoryName, "", "string"); }
            set { Settings.SetValue("PlayerPackages", value.ToString(), CategoryName, "string"); }
        }

        public string Temp
        {
            get { return Settings.GetValue("Temp", CategoryName, "temp", "string"); }
            set { Settings.SetValue("Temp", value.ToString(), CategoryName, "string"); }
        }

        /// <summary>
        /// JsonIgnore keeps this property out of Json.NET serialization. It always returns the
        /// shared constant and has no setter.
        /// </summary>
        [JsonIgnore]
        public string Configuration => Valvavel.Utils.Constants.CONFIG_FOLDER;

        /// <summary>
        /// Plugins has no setting of its own; it always equals Running.
        /// </summary>
        public string Plugins => Running;

        public string Www
        {
            get { return Settings.GetValue("Www", CategoryName, "www", "string"); }
            set { Settings.SetValue("Www", value.ToString(), CategoryName, "string"); }
        }

        [JsonIgnore]
        public string Sites
        {
            // Combined with Www as stored. While Www is relative ("www" by default), the result
            // stays relative, for example www/sites. It becomes an absolute path only when it goes
            // through GetFolder, which resolves it against Running.
            get { return Path.Combine(Www, Directory_Sites); }
            // The empty setter throws away any assigned value. Together with JsonIgnore, this
            // means Sites can neither be stored nor deserialized. The same pattern holds for
            // Playlist, Templates and the thumbnail paths below.
            set { }
        }

        [JsonIgnore]
        public string Playlist
        {
            get { return Path.Combine(Www, Directory_Playlist); }
            set { }
        }

        [JsonIgnore]
        public string Templates
        {
            get { return Path.Combine(Www, Directory_Templates); }
            set { }
        }

        public string Tools
        {
            get { return Settings.GetValue("Tools", CategoryName, "tools", "string"); }
            set { Settings.SetValue("Tools", value.ToString(), CategoryName, "string"); }
        }

        [JsonIgnore]
        public string Running => ServerConfiguration.RunningDir;

        #region asset storage abstraction connection point

        /// <summary>
        /// StorageType the server should use for media download operations
        /// </summary>
        public string MediaStorageType
        {
            // The type tag "mediastoragetype" differs from the plain "string" used elsewhere, but
            // the value is still handled as text, with "local" as the fallback.
            get { return Settings.GetValue("MediaStorageType", CategoryName, "local", "mediastoragetype"); }
            set { Settings.SetValue("MediaStorageType", value.ToString(), CategoryName, "mediastoragetype"); }
        }

        /// <summary>
        /// Connection String to an Azure storage account
        /// </summary>
        public string AzureConnectionString
        {
            get { return Settings.GetValue("AzureConnectionString", CategoryName, "DefaultEndpointsProtocol=https;AccountName=[AccountName];AccountKey=[AccountKey]", "string"); }
            set { Settings.SetValue("AzureConnectionString", value.ToString(), CategoryName, "string"); }
        }

        /// <summary>
        /// Container name of the azure account to use 
        /// </summary>
        public string AzureMediaContainer
        {
            get { return Settings.GetValue("AzureMediaContainer", CategoryName, "local", "string"); }
            set { Settings.SetValue("AzureMediaContainer", value.ToString(), CategoryName, "string"); }
        }

        public bool PublishWidgetsOnAzure
        {
            // This fallback is "True", unlike the other flags here, so the option is on when
            // nothing is stored. Any stored text other than true or false in some letter case
            // makes Boolean.Parse throw.
            get { return Boolean.Parse(Settings.GetValue("PublishWidgetsOnAzure", CategoryName, true.ToString(), "bool")); }
            set { Settings.SetValue("PublishWidgetsOnAzure", value.ToString(), CategoryName, "bool"); }
        }

        /// <summary>
        /// This flag allows valvavel to tighten the mediafiles to an azure container, instead of throwing them to the players
        /// </summary>
        public bool LocalMediaRewriteToAzureEnabled
        {
            get { return Boolean.Parse(Settings.GetValue("LocalMediaRewriteToAzureEnabled", CategoryName, false.ToString(), "bool")); }
            set { Settings.SetValue("LocalMediaRewriteToAzureEnabled", value.ToString(), CategoryName, "bool"); }
        }

        #endregion

        #region storage functionalities

        /// <summary>
        /// If the free space of one of your storage volumes goes below this threshold triggger the automatic cleanup
        /// </summary>
        public int FreeSpaceThreshold
        {
            // Int32.Parse throws on stored text that is not an integer. Unlike the TimeSpan
            // getters below, there is no fallback for that case. The same holds for
            // DownloadThreadCount.
            get { return Int32.Parse(Settings.GetValue("FreeSpaceThreshold", CategoryName, "5", "int")); }
            set { Settings.SetValue("FreeSpaceThreshold", value.ToString(), CategoryName, "int"); }
        }

        /// <summary>
        /// How many download threads the server download can be used at a time
        /// </summary>
        public int DownloadThreadCount
        {
            get { return Int32.Parse(Settings.GetValue("DownloadThreadCount", CategoryName, "4", "int")); }
            set { Settings.SetValue("DownloadThreadCount", value.ToString(), CategoryName, "int"); }
        }

        #endregion

        #region thumbnail configuration

        [JsonIgnore]
        public string ScreenLayoutThumbnails
        {
            get { return Path.Combine(Www, Directory_ScreenLayoutThumbnails); }
            set { }
        }

        [JsonIgnore]
        public string SiteThemeThumbnails
        {
            get { return Path.Combine(Www, Directory_SiteThemeThumbnails); }
            set { }
        }

        [JsonIgnore]
        public string ScreenLayoutThemeThumbnails
        {
            get { return Path.Combine(Www, Directory_ScreenLayoutThemeThumbnails); }
            set { }
        }

        [JsonIgnore]
        public string LayerThumbnails
        {
            get { return Path.Combine(Www, Directory_LayerThumbnails); }
            set { }
        }

        /// <summary>
        /// Toggle to enable or disable the generation of thumbnails
        /// </summary>
        public bool EnableThumbnails
        {
            get { return Boolean.Parse(Settings.GetValue("EnableThumbnails", CategoryName, true.ToString(), "bool")); }
            set { Settings.SetValue("EnableThumbnails", value.ToString(), CategoryName, "bool"); }
        }

        [JsonIgnore]
        public string BookingThumbnails
        {
            get { return Path.Combine(Www, Directory_BookingThumbnails); }
            set { }
        }

        [JsonIgnore]
        public string FeedThumbnails
        {
            get { return Path.Combine(Www, Directory_FeedThumbnails); }
            set { }
        }

        [JsonIgnore]
        public string ScreenThumbnails
        {
            get { return Path.Combine(Www, Directory_ScreenThumbnails); }
            set { }
        }

        [JsonIgnore]
        public string MediaThumbnails
        {
            get { return Path.Combine(Www, Directory_MediaThumbnails); }
            set { }
        }


        [JsonIgnore]
        public string PlayerThumbnails
        {
            get { return Path.Combine(Www, Directory_PlayerThumbnails); }
            set { }
        }

        public string Resources
        {
            // Resources is a stored relative-or-rooted path like Log and Temp. It is not derived
            // from Www, even though it sits with the thumbnail settings.
            get { return Settings.GetValue("Resources", CategoryName, "resources", "string"); }
            set { Settings.SetValue("Resources", value.ToString(), CategoryName, "string"); }
        }

        #endregion

        #region cleaning up timings

        /// <summary>
        /// Time periode between automatic cleanups of the media folder. 
        /// Default is twelve hours.
        /// </summary>
        public TimeSpan MediaFolderCleanInterval
        {
            get
            {
                // Every TimeSpan getter in this region follows the same pattern. It parses the
                // stored text, and if parsing fails for any reason it returns the hard-coded
                // default, which matches the fallback string it passes to GetValue.
                TimeSpan tmp;
                try
                {
                    // The fallback text is TimeSpan.ToString of twelve hours, which is "12:00:00".
                    tmp = TimeSpan.Parse(Settings.GetValue("MediaFolderCleanInterval", CategoryName, new TimeSpan(12, 0, 0).ToString(), "timespan"));
                }
                catch
                {
                    tmp = new TimeSpan(12, 0, 0);
                }

                return tmp;
            }
            set { Settings.SetValue("MediaFolderCleanInterval", value.ToString(), CategoryName, "timespan"); }
        }

        /// <summary>
        /// The time used for the duration since the last call to a certain temp file, when the server should not 
        /// delete it. Value format: days.hours:minutes:seconds (eg: 1.15:47:20)
        /// </summary>
        public TimeSpan TempFilesKeepTime
        {
            get
            {
                TimeSpan tmp;
                try
                {
                    // A stored "1.15:47:20" parses to one day, fifteen hours, forty-seven minutes
                    // and twenty seconds. Text that does not parse gives six hours.
                    tmp = TimeSpan.Parse(Settings.GetValue("TempFilesKeepTime", CategoryName, new TimeSpan(6, 0, 0).ToString(), "timespan"));
                }
                catch
                {
                    tmp = new TimeSpan(6, 0, 0);
                }

                return tmp;
            }
            set { Settings.SetValue("TempFilesKeepTime", value.ToString(), CategoryName, "timespan"); }
        }

        /// <summary>
        /// Time periode between automatic cleanups of the temp folder. 
        /// Default is two hours. Value format: days.hours:minutes:seconds (eg: 1.15:47:20)
        /// </summary>
        public TimeSpan TempFolderCleanInterval
        {
            get
            {
                TimeSpan tmp;
                try
                {
                    tmp = TimeSpan.Parse(Settings.GetValue("TempFolderCleanInterval", CategoryName, new TimeSpan(2, 0, 0).ToString(), "timespan"));
                }
                catch
                {
                    tmp = new TimeSpan(2, 0, 0);
                }

                return tmp;
            }
            set { Settings.SetValue("TempFolderCleanInterval", value.ToString(), CategoryName, "timespan"); }
        }

        /// <summary>
        /// The time used for the duration since the last call to a certain file, when the server should not 
        /// delete it. Value format: days.hours:minutes:seconds (eg: 1.15:47:20)
        /// </summary>
        public TimeSpan FileKeepTime
        {
            get
            {
                TimeSpan tmp;
                try
                {
                    // The seven-day fallback has a day part, so its text is "7.00:00:00".
                    tmp = TimeSpan.Parse(Settings.GetValue("FileKeepTime", CategoryName, new TimeSpan(7, 0, 0, 0).ToString(), "timespan"));
                }
                catch
                {
                    tmp = new TimeSpan(7, 0, 0, 0);
                }

                return tmp;
            }
            set { Settings.SetValue("FileKeepTime", value.ToString(), CategoryName, "timespan"); }
        }

        public TimeSpan DownloadRetryTimeout
        {
            get
            {
                TimeSpan tmp;
                try
                {
                    // The thirty-second fallback formats as "00:00:30".
                    tmp = TimeSpan.Parse(Settings.GetValue("DownloadRetryTimeout", CategoryName, new TimeSpan(0, 0, 30).ToString(), "timespan"));
                }
                catch
                {
                    tmp = new TimeSpan(0, 0, 30);
                }

                return tmp;
            }
            set { Settings.SetValue("DownloadRetryTimeout", value.ToString(), CategoryName, "timespan"); }
        }

        #endregion

        /// <summary>
        /// Return the folder Direvtoryinfo for a Folder enum entry
        /// </summary>
        public DirectoryInfo GetFolder(FOLDERS folder)
        {
            // Fast path without the lock. The check is repeated inside the lock so that two
            // threads cannot both resolve the same key.
            if (!resolvedFolders.ContainsKey(folder))
            {
                // Locking the dictionary object makes sure only one thread resolves a given key.
                // Without the second check inside the lock, two threads that both missed the cache
                // could each create the directory and reflect over the property.
                lock (resolvedFolders)
                {
                    if (!resolvedFolders.ContainsKey(folder))
                    {
                        var folderName = folder.ToString();
                        // The enum name has to match a public property of this class exactly, for
                        // example Log or Temp. If no property matches, GetProperty returns null,
                        // and the next line throws NullReferenceException.
                        var property = typeof(StorageSettings).GetProperty(folderName);
                        // The property value is cast to string, so the matching property has to
                        // return a string. Derived properties such as Sites work here because
                        // their getters build the path on each call.
                        var value = property.GetValue(this, null);
                        // The path is resolved against Running. Resolving Log with the default
                        // "logs" while Running is /srv/app creates and caches /srv/app/logs.
                        resolvedFolders.TryAdd(folder, new DirectoryInfo(CreateDir(Running, (string)value)));
                    }
                }
            }

            // After the block above, the key is always present, so the indexer does not throw
            // KeyNotFoundException here.
            return resolvedFolders[folder];
        }

        private string CreateDir(string wDir, string sDir)
        {
            DirectoryInfo dir = null;
            // A rooted sDir is used as is, and wDir is ignored. A relative sDir is placed under
            // wDir.
            if (Path.IsPathRooted(sDir))
            {
                dir = new DirectoryInfo(sDir);
            }
            else
            {
                dir = new DirectoryInfo(Path.Combine(wDir, sDir));
            }

            if (!dir.Exists)
            {
                // Create also creates any missing parent directories, so nested relative paths
                // such as www/thumbnails/media are built in one call.
                dir.Create();
            }

            // FullName is the absolute path, so GetFolder caches an absolute location even when
            // the setting was relative.
            return dir.FullName;
        }
    }
}
