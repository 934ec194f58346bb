/*
 * Process-wide content manager that links media storage, the conversion role, a FileManager and a
 * web manager. Init creates the single instance and picks an Azure or IIS web manager from the
 * configured storage type. Start launches a thread that runs the file manager and the web manager
 * every 200 ms until Stop clears the shared run flag. Publishing calls go through the conversion
 * role, storage and web manager in that order. The optional waits poll until content is published,
 * the timeout runs out, or the manager stops.
 */
using System.IO;
using System.Threading;
using LorvoDex.Server;
using AldeVel.Models.Base;
using AldeVel.Models.Playlist;
using AldeVel.Server;
using AldeVel.Services;
using Valvavel.Contracts.Server;
using Valvavel.Contracts.Server.Definitions;
using System.Collections.Generic;
using System;
using AldeVel.Models;
using log4net;
using Valvavel.Server.Configuration;
using System.Linq;
using System.Net;

namespace Valvavel.Server.Managers
{
    public class ContentManager:IContentManager
    {
        static ILog log = LogManager.GetLogger(typeof(ContentManager));

        private static ContentManager _contentManager = null;

        private ServerConfiguration _config;
        private IServerConnection _serverConnection;
        private Thread runThread;
        private FileManager _fManager;
        private IWebManager _webManager;

        /// <summary>
        /// Public field that is also exposed read-only through MediaStorage.
        /// </summary>
        public ICoreMediaStorage _mediaStorage;
        public ICoreMediaStorage MediaStorage
        {
            get
            {
                return _mediaStorage;
            }
        }

        private IConversionRole _conversionRole = null;

        public IConversionRole ConvertManager
        {
            get { return _conversionRole; }
        }

        /// <summary>
        /// Returns null until Init has run, and logs at debug level when it does.
        /// </summary>
        public static ContentManager Instance
        {
            get
            {
                if (_contentManager == null)
                {
                    log.Debug("Content Manager is not yet initialized!");
                }

                return _contentManager;
            }
        }

        /// <summary>
        /// Shared by the worker loop and the publish wait loops. Stop sets it to false so they all
        /// exit.
        /// </summary>
        private bool run = true;
        private ContentManager(IServerConnection serverConnection, ICoreMediaStorage storageProvider, IConversionRole conversionRole, CleanupActions cleanupAction)
        {
            _serverConnection = serverConnection;
            _config = ServerConfiguration.Instance;
            _mediaStorage = storageProvider;
            _conversionRole = conversionRole;
            _fManager = new FileManager(serverConnection, _config, cleanupAction);

            // Only the exact, case-sensitive value "azure" selects AzureWebManager. Any other
            // value gets IISWebManager.
            if (_config.StorageSettings.MediaStorageType == "azure")
            {
                _webManager = new AzureWebManager(this);
            }
            else
            {
                _webManager = new IISWebManager(this);
            }
        }

        /// <summary>
        /// Only the first call builds the instance. Later calls log a warning and ignore their
        /// arguments until Reset clears the instance.
        /// </summary>
        public static void Init(IServerConnection serverConnection, ICoreMediaStorage storageProvider, IConversionRole conversionRole, CleanupActions cleanupAction)
        {
            if (_contentManager == null)
            {
                _contentManager = new ContentManager(serverConnection, storageProvider, conversionRole, cleanupAction);
            }
            else
            {
                log.Warn("Cannot init ContentManager again, its already started!");
            }
        }

        /// <summary>
        /// The file manager is started before the worker thread that calls its Run.
        /// </summary>
        public void Start()
        {
            _fManager.Start();
            runThread = new Thread(Run);
            runThread.Name = "ContentManager";
            runThread.Start();
        }

        /// <summary>
        /// Clears the run flag first so the loops can end, then stops the file manager and the
        /// conversion role. It then polls every 10 ms for up to 2 seconds for the thread to exit,
        /// and aborts the thread if it is still alive.
        /// </summary>
        public void Stop()
        {
            run = false;
            if (_fManager != null)
            {
                _fManager.Stop();
            }

            if (_conversionRole != null)
            {
               _conversionRole.Stop();
            }

            DateTime end = DateTime.UtcNow.AddSeconds(2);
            while (runThread != null && runThread.IsAlive && DateTime.UtcNow < end)
            {
                Thread.Sleep(10);
            }

            if (runThread!=null && runThread.IsAlive)
            {
                runThread.Abort();
            }
        }

        private void Run()
        {
            // Interval between passes: 200 ms.
            TimeSpan sleep = new TimeSpan(0, 0, 0, 0, 200);
            while (run)
            {
                _fManager.Run();
                _webManager.Run();
                Thread.Sleep(sleep);
            }
        }

         #region IContentManager Members

        public FileInfo GetLocalFile(string identifier, string fileExtension, string siteIdentifier, MediaStorageCategories category)
        {
            return MediaStorage.GetLocalFileInfo(identifier, fileExtension, siteIdentifier, category);            
        }
     
        public List<string> ClearAllConversions(string playerIdentifier)
        {
            return _conversionRole.ClearAllConversions(playerIdentifier);
        }

        public void ClearIfStillEmpty(string playerIdentifier, List<string> ceIdentifiers)
        {
            _conversionRole.ClearIfStillEmpty(playerIdentifier, ceIdentifiers);
        }

        public void Cleanup(string playerIdentifier, string ownerSiteIdentifier, string playlistUrl)
        {
            RemovePlaylist(playerIdentifier, ownerSiteIdentifier, playlistUrl);
        }

        /// <summary>
        /// The log line is wrapped in a try block because indexing element 0 throws when the
        /// booking has no elements. That failure is swallowed. When async is false, the method
        /// polls up to 100 times at 100 ms, about 10 seconds, until every item is published or run
        /// is cleared. It returns the list whether or not publishing finished.
        /// </summary>
        public List<PublishedMedia> PublishMedia(MediaBooking mediaBooking, ContentProperties properties, string playerIdentifier, bool relativePaths, bool async = true)
        {           
            try
            {
                log.Debug("Publishing media for: " + mediaBooking.MediaBookingElements[0].Media.Name);
            }
            catch (Exception)
            {
            }

            List<PublishedMedia> medias = ConvertMedia(mediaBooking, properties, playerIdentifier, async);
            List<PublishedMedia> result = _webManager.PublishMediaAsync(medias, relativePaths);

            if (!async)
            {
                int timeout = 100;
                while (run && timeout-- > 0 && result.Any(a => !IsMediaPublished(a)))
                {
                    Thread.Sleep(100);
                }
            }

            return result;
        }

        public string PublishMediaKey(MediaBooking mediaBooking, ContentProperties properties)
        {
            return _conversionRole.PublishMediaKey(mediaBooking, properties);
        }

        /// <summary>
        /// Stores the file under its name without extension, so "logo.png" gives identifier "logo"
        /// and extension ".png". It wraps the file in a PublishedMedia whose Media has Id 0 and the
        /// given owner site.
        /// </summary>
        public PublishedMedia PublishLocalFile(FileInfo file, MediaStorageCategories category, bool relativePaths, bool waitForCompleted, string siteIdentifier)
        {
            log.Debug("Publishing file " + file.FullName);

            Media m = new Media();
            m.Id = 0;
            m.OwnerSiteIdentifier = siteIdentifier;

            PublishedMedia publishedMedia = new PublishedMedia(file, null, m, null);
            MediaStorage.AddFile(Path.GetFileNameWithoutExtension(file.Name), file.Extension, siteIdentifier,
                category, file);
            PublishedMedia pm = _webManager.PublishMediaAsync(new List<PublishedMedia>() { publishedMedia }, relativePaths).First();
            // Waits up to 100 × 100 ms for the storage to report the file. A timeout is not
            // reported to the caller.
            if (waitForCompleted)
            {
                int timeout=100;
                while (run && !_webManager.IsPublished(Path.GetFileNameWithoutExtension(file.Name), file.Extension, siteIdentifier, category) && timeout-- > 0)
                {
                    Thread.Sleep(100);
                }
            }


            return pm;
        }

        /// <summary>
        /// Stores the file as a PlaylistItems entry keyed by the player identifier and returns an
        /// absolute URL. A file with no extension is stored with ".html".
        /// </summary>
        public string PublishPlaylist(FileInfo file, string identifier, string siteIdentifier)
        {
            log.Debug("Publishing playlist file:" + file.FullName + " for player with identifier:" + identifier);
            string ext = file.Extension;
            if (string.IsNullOrEmpty(ext))
            {
                ext = ".html";
            }
            MediaStorage.AddFile(identifier, ext, siteIdentifier, MediaStorageCategories.PlaylistItems, file);
            string url = _webManager.PublishFile(identifier, ext, siteIdentifier, MediaStorageCategories.PlaylistItems);

            log.Debug("Returning url for published playlist: " + url);
            return url;
        }

        /// <summary>
        /// Deletion always uses the ".html" extension. Failures are logged and not rethrown.
        /// </summary>
        public void RemovePlaylist(string identifer, string ownerSiteIdentifier, string playlistUrl)
        {
            log.Info("Will remove playlist file for player with identifier " + identifer);
            try
            {
                MediaStorage.DeleteFile(identifer, ".html", ownerSiteIdentifier,
                    MediaStorageCategories.PlaylistItems);
            }
            catch (Exception ex)
            {
                log.Error("Failed to delete playlist files", ex);
            }
        }
       
        /// <summary>
        /// The log line is guarded the same way as in PublishMedia. The result comes from the
        /// conversion role.
        /// </summary>
        public List<PublishedMedia> ConvertMedia(MediaBooking mediaBooking, ContentProperties properties, string playerIdentifier, bool async)
        {
            try
            {
                log.Debug("Convert media for: " + mediaBooking.MediaBookingElements[0].Media.Name);
            }
            catch (Exception)
            {
            }
            return _conversionRole.ConvertMedia(mediaBooking, properties, playerIdentifier);
        }

        /// <summary>
        /// Only a FileInfo is checked, against the Objects category. A folder or a null LocalFile
        /// counts as published.
        /// </summary>
        public bool IsMediaPublished(PublishedMedia publishedMedia)
        {
            FileSystemInfo localFile= publishedMedia.LocalFile;
            if(localFile is FileInfo)
            {
                return IsFilePublished(Path.GetFileNameWithoutExtension(localFile.Name),localFile.Extension,
                       publishedMedia.Media.OwnerSiteIdentifier, MediaStorageCategories.Objects);
            }
            return true;
        }

        public bool IsFilePublished(string identifier, string extension, string siteIdentifier, MediaStorageCategories category)
        {
            return _webManager.IsPublished(identifier, extension, siteIdentifier, category);
        }

        /// <summary>
        /// Read straight from configuration and does not need an instance.
        /// </summary>
        public static string LocalWwwFolder
        {
            get
            {
                return ServerConfiguration.Instance.StorageSettings.Www;
            }
        }
        public string GetWwwMediaFolder(bool relativePath)
        {
            return _webManager.GetFolderUrl(MediaStorageCategories.Objects, relativePath);
        }

        public string GetWwwRootFolder(bool relativePath)
        {
            return _webManager.GetWwwRootFolder(relativePath);
        }

        public void LogCurrentConversions()
        {
            _conversionRole.LogCurrentConversions();
        }

        public void PublishFolder(DirectoryInfo folder)
        {
            this._webManager.PublishFolder(folder);
        }

        /// <summary>
        /// When shared is true, the site identifier "shared" is used instead of the media's owner
        /// site.
        /// </summary>
        public string GetMediaUrl(Media mediaItem, bool shared)
        {
            return _webManager.GetWebUrl(mediaItem.Identifier, mediaItem.Extension, shared ? "shared" : mediaItem.OwnerSiteIdentifier,
                MediaStorageCategories.Objects);
         
        }

        public void ConvertHtml(string url, FileInfo resultingFile, int width, int height)
        {
            _conversionRole.ConvertHtml(url, resultingFile, width, height);
        }
        #endregion

        /// <summary>
        /// Only clears the stored instance and does not stop it. The next Init then builds a new
        /// one.
        /// </summary>
        public static void Reset()
        {
            _contentManager = null;
        }

        public string ConvertUrlToLocal(string url)
        {
            return _webManager.ConvertUrlToLocal(url);
        }

        /// <summary>
        /// When the file is missing locally, it is downloaded to a temp file with a GUID name and
        /// then moved into place. This keeps a partial download out of the final path. A
        /// WebException is logged and rethrown. Other errors, such as a failed move, propagate
        /// without logging.
        /// </summary>
        public FileInfo GetMediaFile(Media media)
        {
            string siteIdentifier=media.OwnerSiteIdentifier;
            FileInfo localFile = GetLocalFile(media.Identifier, media.Extension, siteIdentifier, MediaStorageCategories.Objects);

            try
            {
                if (!localFile.Exists)
                {
                    FileInfo tmpFile = new FileInfo(Path.Combine(ServerConfiguration.Instance.StorageSettings.GetFolder(FOLDERS.Temp).FullName, Guid.NewGuid().ToString() + ".download.tmp"));
                    using (WebClient webClient = new WebClient())
                    {
                        webClient.DownloadFile(media.MediaUrl, tmpFile.FullName);
                    }
                    tmpFile.MoveTo(localFile.FullName);
                    localFile.Refresh();
                }
            }
            catch (WebException)
            {
                log.Warn("Failed to download media " + media.Name + " with identifier " + media.Identifier + " in site " + media.OwnerSiteIdentifier + " from url " + media.MediaUrl);
                throw;
            }

            return localFile;
        }

        /// <summary>
        /// Unlike GetMediaFile, this never downloads and may return a file that does not exist.
        /// </summary>
        public FileInfo GetLocalFile(Media media)
        {
            return GetLocalFile(media.Identifier, media.Extension, media.OwnerSiteIdentifier, MediaStorageCategories.Objects);
        }
    }
}
