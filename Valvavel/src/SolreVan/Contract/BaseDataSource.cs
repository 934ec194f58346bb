/*
 * Runs one data source's periodic sync against the Valvavel server and holds the upload, replace
 * and delete helpers that subclasses call from SynchronizeData. Start arms a one-shot timer; each
 * tick runs BeforeRun, CheckServerEvents and SynchronizeData, then re-arms itself with the normal
 * or retry interval. A server "changed" event reloads the data source, resets state and rebuilds
 * the timer. A per-folder media list cache, locked on the dictionary itself, is shared by the
 * helpers and patched or cleared after each server change. A per-path failure list keeps a file
 * that failed from being uploaded again for an hour.
 */
using log4net;
using Newtonsoft.Json;
using Nito.AsyncEx;
using Valvavel.Contracts.Server;
using SolreVan.Configuration;
using QuataVel.Services.Interfaces;
using Valvavel.Shared.Enums;
using MediaStatuses = Valvavel.Shared.Enums.MediaStatuses;
using Valvavel.Shared.Models.Server.Media.Out;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Timers;
using AldeVel.Models;
using AldeVel.Models.Events;
using AldeVel.Models.Settings;

namespace SolreVan.Contract
{
    /// <summary>
    /// Generic base for data sources; T wraps the raw settings of the DataSource as a typed
    /// settings object, which LoadSettings refreshes on construction and on every reload.
    /// </summary>
    public abstract class BaseDataSource<T> : IDataSource where T : TypedSettings, new()
    {
        protected ILog _log = LogManager.GetLogger(typeof(BaseDataSource<T>));
        public DataSource dataSource;
        protected Timer timer;
        protected IInputPlugin plugin;
        protected T dataSourceSettings = new T();
        protected string playlistUrl;

        protected DateTime timeWhenStartedWaitingForPlaylistReady = DateTime.MinValue;

        /// <summary>
        /// Full local file path mapped to the local time of its last failed upload or post-upload
        /// step; UploadFile skips such a path for one hour, and a data source reload empties it.
        /// </summary>
        protected Dictionary<string, DateTime> FailedMedia = new Dictionary<string, DateTime>();
        /// <summary>
        /// Media lists per server folder id, as returned by GetMediaItemsInSynchFolder; every
        /// access locks this dictionary, and a failed upload clears it entirely so the next lookup
        /// refetches from the server.
        /// </summary>
        protected Dictionary<int, List<Media>> folderContentCache = new Dictionary<int, List<Media>>();
        
        /// <summary>
        /// Set when a tick or a reload fails; timer_Elapsed resets it at the start of each tick and
        /// reads it in its finally block to choose the retry interval instead of the sync
        /// frequency.
        /// </summary>
        private bool error = false;
        private bool _isRunning = false;

        /// <summary>
        /// Throws InvalidOperationException rather than returning null, so every helper that calls
        /// the server fails with a message naming this data source when the plugin has no
        /// connection.
        /// </summary>
        public IValvavelPublisherService ValvavelPublisherService
        {
            get
            {
                var service = plugin.ValvavelPublisherService;
                if (service == null)
                {
                    throw new InvalidOperationException(
                        "The input plugin has no connection to Valvavel, so data source \"" + Identifier + "\" cannot synchronize. " +
                        "The plugin failed to start; see the earlier errors in this log.");
                }
                return service;
            }
        }

        public abstract void SynchronizeData();

        public bool IsRunning
        {
            get { return _isRunning; }
        }

        public DateTime LastSeen { get; set; }
        public string Identifier { get; set; }
        public string ConnectionIdentifier { get; set; }

        /// <summary>
        /// Settings are loaded before Init so subclass Init code already sees the typed settings;
        /// Start calls Init again before the timer is armed.
        /// </summary>
        public BaseDataSource(IInputPlugin plugin, DataSource dataSource)
        {
            this.plugin = plugin;
            this.dataSource = dataSource;
            Identifier = dataSource.Identifier;
            LoadSettings();
            Init();
        }

        /// <summary>
        /// Resetting LastSeen to DateTime.MinValue and setting _isRunning before StartTimer lets
        /// the first tick, ten seconds later, see the source as running.
        /// </summary>
        public void Start()
        {
            Init();
            LastSeen = DateTime.MinValue;
            _isRunning = true;
            StartTimer();
        }

        private void LoadSettings()
        {
            dataSourceSettings.Settings = dataSource.Settings;
        }

        /// <summary>
        /// A new timer fires once after 10 seconds; AutoReset is false, so timer_Elapsed re-arms it
        /// itself after each run and a slow sync cannot overlap the next tick.
        /// </summary>
        private void StartTimer()
        {
            timer = new Timer(10000);
            timer.AutoReset = false;
            timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
            timer.Start();
        }

        void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                error = false;
                timer.Stop();

                Run();
            }
            catch
            {
                error = true;
                throw;
            }
            finally
            {
                // The timer is restarted even when Run throws, so one failed sync never stops
                // later syncs; a stopped source is not restarted.
                if (error)
                {
                    // The retry interval comes from plugin config and the normal interval from the
                    // data source, e.g. a SynchFrequency of 5 minutes sets Interval to 300000 ms
                    // and logs 300 seconds.
                    timer.Interval = plugin.GetConfig().RetryOnErrorInterval.TotalMilliseconds;
                    _log.Debug("Run failed. Next run scheduled after " + (timer.Interval / 1000).ToString() + " seconds");
                }
                else
                {
                    timer.Interval = dataSource.SynchFrequency.TotalMilliseconds;
                    _log.Debug("Next run scheduled after " + dataSource.SynchFrequency.TotalSeconds.ToString() + " seconds");
                }
                // A source stopped during the run is not re-armed, because Stop clears _isRunning.
                if (_isRunning)
                    timer.Start();
            }
        }

        public virtual void BeforeRun() { }

        /// <summary>
        /// Order matters: BeforeRun and CheckServerEvents can react to server state, including a
        /// reload, before SynchronizeData works with the current settings.
        /// </summary>
        protected void Run()
        {
            BeforeRun();
            CheckServerEvents();
            plugin.AddLogEvent(dataSource.Identifier, "Time to syncronize datasource");
            SynchronizeData();
        }

        protected virtual void CheckServerEvents()
        {
        }
        
        
        /// <summary>
        /// Fetches the data source again from the server; if the call throws, the error flag is set
        /// so a tick in progress schedules a retry, and the current data source is kept; a null
        /// result also keeps it.
        /// </summary>
        protected virtual void DataSourceChanged()
        {
            DataSource dataSource;
            try
            {
                dataSource = AsyncContext.Run(() => plugin.ValvavelPublisherService.GetResource<DataSource>(Identifier));
            }
            catch (Exception e)
            {
                _log.Warn("Failed to update datasource \"" + this.dataSource.Name + "\". Maybe connection to server is down?");
                _log.Warn(e);
                error = true;
                return;
            }

            if (dataSource == null)
                return;

            this.dataSource = dataSource;
            try
            {
                // Clearing FailedMedia lets files that failed under the old settings be tried
                // again at once instead of after the hour-long wait.
                FailedMedia.Clear();
                _log.Info("DataSource \"" + dataSource.Name + "\" updated from server.");
                
                // The old timer is stopped and dropped before Reset and Init, and StartTimer then
                // creates a fresh one with the 10-second first delay, so the next sync runs with
                // the reloaded settings.
                if (timer != null)
                {
                    timer.Stop();
                    timer = null;
                }
                
                LoadSettings();
                
                Reset();
                Init();
                StartTimer();
            }
            catch (Exception ex)
            {
                _log.Warn("Failed to reload datasource with exception " + ex);
            }
        }

        protected virtual void Reset()
        {

        }

        protected virtual void Init()
        {
        }

        /// <summary>
        /// Clearing _isRunning keeps the timer from re-arming and makes a running UploadFile poll
        /// loop throw on its next pass.
        /// </summary>
        public virtual void Stop()
        {
            _isRunning = false;
            if (timer != null)
                timer.Stop();
            Reset();
        }

        /// <summary>
        /// Uploads a local file into a server folder, optionally replacing media replaceMediaId,
        /// waits for server conversion, then tags it, applies settings and stores the checksum. It
        /// returns the uploaded Media, or null when the file is in its failure wait, the upload
        /// returns nothing, the server has no record of it, or any step throws.
        /// </summary>
        protected Media UploadFile(FileInfo file, MediaFolder folder, string md5checksum, int replaceMediaId = 0)
        {
            try
            {
                if (FailedMedia.ContainsKey(file.FullName))
                {
                    // Example: a failure recorded 40 minutes ago plus one hour is still 20 minutes
                    // ahead of now, so the file is skipped; after 61 minutes the check fails and
                    // the upload proceeds.
                    if (FailedMedia[file.FullName].AddHours(1) > DateTime.Now)
                    {
                        _log.Warn("Will NOT try to upload \"" + file.FullName + " since it have failed " + (int)DateTime.Now.Subtract(FailedMedia[file.FullName]).TotalMinutes + " minutes ago. Failed media will have to wait at least 1 hour.");
                        return null;
                    }
                }

                var path = ServerConfiguration.Instance.StorageSettings.GetFolder(FOLDERS.Temp).FullName;
                // The file is uploaded from a copy with a random GUID name and the original
                // extension in the temp folder; if copying fails the original file itself is read.
                FileInfo temp = new FileInfo(Path.Combine(path, Guid.NewGuid().ToString() + file.Extension));
                try
                {
                    file.CopyTo(temp.FullName);
                }
                catch (Exception ex)
                {
                    _log.Warn("Failed to copy \"" + file.FullName + "\" to \"" + temp.FullName + "\" with exception " + ex);
                    temp = file;
                }

                var uploadMedia = new Media()
                {
                    MediaType = AldeVel.Models.MediaTypes.Unknown,
                    Name = file.Name,
                    Path = file.FullName,
                    Folder = folder
                };

                Media media = null;
                try
                {
                    using (var stream = File.OpenRead(temp.FullName))
                    {
                        media = AsyncContext.Run(() => ValvavelPublisherService.UploadMedia(
                            stream, uploadMedia, replaceMediaId: replaceMediaId));
                    }
                }
                catch (Exception e)
                {
                    _log.Warn("Failed to upload media with error:", e);
                }
                // Only the temp copy is deleted, never the original file, which is what temp
                // points to when the copy failed.
                if (temp.FullName != file.FullName)
                {
                    temp.Delete();
                }

                if (media == null)
                {
                    _log.Warn("Failed to upload file: " + file.Name + ". Got no media items in return.");
                    // The whole cache is cleared, not only this folder, so every later lookup
                    // reloads from the server.
                    lock (folderContentCache)
                    {
                        folderContentCache.Clear();
                    }
                    return null;
                }


                // The 20-minute limit starts before the first media lookup and covers all status
                // polls.
                var timeout = DateTime.UtcNow.AddMinutes(20);
                // Wait for conversion to be done
                var mediaModel = AsyncContext.Run(() => ValvavelPublisherService.GetMediaAsync(Guid.Parse(media.Identifier), Guid.Parse(media.OwnerSiteIdentifier)));
                
                if (mediaModel == null)
                {
                    _log.Warn("Media is missing on server");
                    return null;
                }

                var status = mediaModel.ConversionStatus;
                // The first status check runs at once and each later one after a 5-second sleep;
                // both exceptions thrown in the loop are caught by the outer catch, which records
                // the failure and returns null.
                var sleepBeforeCheck = false;
                while (status == MediaStatuses.Converting)
                {
                    if (!IsRunning)
                    {
                        throw new Exception("Aborting media upload since datasource is stopped");
                    }
                    if (DateTime.UtcNow > timeout)
                    {
                        throw new TimeoutException("Failed to convert file " + media.Name);
                    }
                    
                    if (sleepBeforeCheck)
                    {
                        System.Threading.Thread.Sleep(5000);
                    }

                    status = AsyncContext.Run(() => ValvavelPublisherService.GetMediaConversionStatusAsync(mediaModel.Identifier, mediaModel.OwnerSiteIdentifier));
                    sleepBeforeCheck = true;
                    _log.Debug("Waiting for media \"" + media.Name + "\" to finish converting on server...");
                }

                try
                {
                    SetSyncTag(mediaModel.Identifier, mediaModel.OwnerSiteIdentifier);
                    ApplyDataSourceSettingsToNewMedia(mediaModel.Identifier, mediaModel.OwnerSiteIdentifier, mediaModel.MediaType);
                    SetMetaData(mediaModel.Identifier, mediaModel.OwnerSiteIdentifier, md5checksum);

                    // The new media is appended only when this folder's list is already cached; an
                    // uncached folder is fetched in full on its next lookup.
                    lock (folderContentCache)
                    {
                        if (folderContentCache.ContainsKey(folder.Id))
                        {
                            folderContentCache[folder.Id].Add(media);
                        }
                    }
                }
                catch (Exception e)
                {
                    _log.Warn("Failed to save media item \"" + media.Name + "\". Got following error: " + e);
                    mediaModel = AsyncContext.Run(() => ValvavelPublisherService.GetMediaAsync(mediaModel.Identifier, mediaModel.OwnerSiteIdentifier));
                    if (mediaModel == null)
                    {
                        _log.Warn("Could not find media \"" + file.Name + "\" or its read only");
                    }
                    _log.Warn("Will add this file to ignore list to avoid filling Valvavel Media Library");
                    // Although a post-upload step failed, the uploaded media is still returned;
                    // the path is recorded as failed so the next hour of syncs does not upload it
                    // again.
                    FailedMedia[file.FullName] = DateTime.Now;
                }

                return media;

            }
            catch (Exception e)
            {
                _log.Warn(string.Format("Failed to update file \"{0}\" with error:{1}", file.FullName, e));
                FailedMedia[file.FullName] = DateTime.Now;
            }
            return null;
        }

        protected void SetMetaData(Guid mediaIdentifier, Guid ownerSiteIdentifier, string md5checksum)
        {
            ValvavelPublisherService.SetMediaMd5Checksum(mediaIdentifier, ownerSiteIdentifier, md5checksum).Wait();
        }
        protected virtual void ApplyDataSourceSettingsToNewMedia(Guid mediaIdentifier, Guid ownerSiteIdentifier, Valvavel.Shared.Enums.MediaTypes mediaType)
        {
            // Override to apply custom media settings
        }

        protected void SetSyncTag(Guid mediaIdentifier, Guid ownerSiteIdentifier)
        {
            ValvavelPublisherService.MarkMediaAsSynchronized(mediaIdentifier, ownerSiteIdentifier).Wait();
        }

        /// <summary>
        /// Returns the file's MD5 as 32 lowercase hex characters without dashes; the file is opened
        /// with FileShare.ReadWrite so a file still open for writing elsewhere can be hashed. On
        /// any error a fresh GUID string is returned instead, which differs on every call.
        /// </summary>
        protected string CalculateMd5(FileInfo file)
        {
            try
            {
                using (var md5 = MD5.Create())
                {
                    using (var stream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
                    }
                }
            }
            catch (Exception e)
            {
                _log.Warn("Failed to calculate md5 with error: " + e);
                return Guid.NewGuid().ToString();
            }
        }

        /// <summary>
        /// Finds a media item with the same file name, compared case-insensitively, in the folder's
        /// cached or fetched list; it returns early when the file's last write time is not later
        /// than that item's CreatedDate.
        /// </summary>
        protected void UpdateFile(FileInfo file, MediaFolder folder, string md5checksum)
        {
            var matchingMediaItem = GetMediaItemsInSynchFolder(folder.Id).Find(a => a.Name.ToLower() == file.Name.ToLower());
            if (matchingMediaItem != null && file.LastWriteTime <= matchingMediaItem.CreatedDate)
                return;

            UpdateFile(file, matchingMediaItem, folder, md5checksum);
        }

        /// <summary>
        /// Acts only when a matching item exists: it uploads the file as a replacement for that
        /// item's id. When matchingMediaItem is null nothing is uploaded.
        /// </summary>
        protected void UpdateFile(FileInfo file, Media matchingMediaItem, MediaFolder folder, string md5checksum)
        {
            if (matchingMediaItem != null)
            {
                Media uploadedMediaItem = null;
                try
                {
                    uploadedMediaItem = UploadFile(file, folder, md5checksum, matchingMediaItem.Id);
                }
                catch (Exception e)
                {
                    _log.Warn("Failed to update file. " + e);
                    lock (folderContentCache)
                    {
                        _log.Info("Upload failed -> Clearing local folder/media cache");
                        folderContentCache.Clear();
                    }
                }

                // A null result means UploadFile failed or skipped the file, so the whole cache is
                // cleared to force fresh server lists.
                if (uploadedMediaItem == null)
                {
                    lock (folderContentCache)
                    {
                        _log.Info("Upload failed -> Clearing local folder/media cache");
                        folderContentCache.Clear();
                    }
                    return;
                }
                _log.Info("Replacing file " + matchingMediaItem.Name + " (id:" + matchingMediaItem.Id + ") with the new uploaded file " + uploadedMediaItem.Name + " (id:" + uploadedMediaItem.Id + ")");

                // UploadFile has already appended the new item to a cached folder list; removing
                // the replaced id leaves the list with only the new item for this file.
                lock (folderContentCache)
                {
                    if (folderContentCache.ContainsKey(folder.Id))
                    {
                        _log.Info("Removing mediaitem " + matchingMediaItem.Id + " from local folder/media cache");
                        folderContentCache[folder.Id].RemoveAll(a => a.Id == matchingMediaItem.Id);
                    }
                }
            }
        }
        
        /// <summary>
        /// Deletes the media on the server, passing force through, and removes it from the cached
        /// folder list; on failure only this folder's cache entry is dropped so its contents are
        /// refetched on the next lookup.
        /// </summary>
        protected void DeleteFile(Media mediaItem, MediaFolder folder, bool force = false)
        {
            try
            {
                AsyncContext.Run(() => ValvavelPublisherService.DeleteResource<Media>(mediaItem.Id, force));
                
                lock (folderContentCache)
                {
                    if (folderContentCache.ContainsKey(folder.Id))
                    {
                        folderContentCache[folder.Id].RemoveAll(a => a.Id == mediaItem.Id);
                    }
                }
            }
            catch (Exception e)
            {
                _log.Warn("Failed to delete media item \"" + mediaItem.Name + "\" with error " + e);
                lock (folderContentCache)
                {
                    folderContentCache.Remove(folder.Id);
                }
            }
        }

        /// <summary>
        /// Returns the cached list itself, not a copy, so changes made by the helpers through the
        /// cache are seen by callers holding it. The lock is released during the server call, which
        /// expands each media item's Children and MetaData.
        /// </summary>
        protected List<Media> GetMediaItemsInSynchFolder(int folderId)
        {
            lock (folderContentCache)
            {
                if (folderContentCache.ContainsKey(folderId))
                {
                    _log.Debug("Found media list in folder cache, will use it");
                    return folderContentCache[folderId];
                }
            }

            var folder = AsyncContext.Run(() => ValvavelPublisherService.GetResource<MediaFolder>(folderId, fullExpand: false, query: "?$expand=Media($expand=Children,MetaData)"));

            lock (folderContentCache)
            {
                // A null Media list is returned to the caller but not cached, so the next call
                // queries the server again.
                if (folder.Media == null)
                {
                    _log.Warn("Failed to search media library, got no result. Please check the server _log for errors.");
                    return folder.Media;
                }
                // Another thread may have cached this folder while the call was running.
                folderContentCache[folderId] = folder.Media;
            }
            return folder.Media;
        }

        /// <summary>
        /// Public entry for a reload of this data source's settings from the server.
        /// </summary>
        public void Update()
        {
            DataSourceChanged();
        }

        /// <summary>
        /// Handles only DataSourceChanged and SyncNow; other event types are ignored. SyncNow runs
        /// SynchronizeData on the caller's thread, outside the timer schedule. Exceptions are
        /// logged and not rethrown.
        /// </summary>
        public void AddNewEvent(DataSourceEvent dataSourceEvent)
        {
            var eventType = dataSourceEvent.EventType;
            try
            {
                if (eventType == DataSourceEventTypes.DataSourceChanged)
                {
                    _log.Info("DataSource Changed Event received");
                    DataSourceChanged();
                }
                else if (eventType == DataSourceEventTypes.SyncNow)
                {
                    _log.Info("Sync Now Event received");
                    plugin.AddLogEvent(dataSource.Identifier, "Force sync datasource");
                    SynchronizeData();
                }
            }
            catch (Exception e)
            {
                _log.Warn("Failed to run event (" + eventType + ") with exception: " + e);
            }
        }
    }
}
