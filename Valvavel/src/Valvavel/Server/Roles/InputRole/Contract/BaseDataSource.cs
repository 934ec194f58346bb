/*
 * Runs one input data source on a self-rescheduling one-shot timer: each tick calls BeforeRun,
 * CheckServerEvents and then the subclass's SynchronizeData, which uses the protected upload,
 * update and delete helpers against the server connection. Start must come first, because it opens
 * the connection through Init and arms the timer, and Stop clears the running flag so later ticks
 * and uploads in progress stop. A change to the data source definition, pushed as an event or
 * requested through Update, refetches it and, if it differs, rebuilds the connection and timer.
 * Media listings per folder are cached and kept in step with uploads and deletes, and files whose
 * upload failed are skipped for an hour.
 */
using Newtonsoft.Json;
using Valvavel.Contracts.Server;
using Valvavel.Server.Configuration;
using Valvavel.Server.CoreRole.Contract;
using Valvavel.Server.Roles.InputRole.Events;
using Valvavel.Utils.Client;
using AldeVel.Models;
using AldeVel.Models.Base;
using AldeVel.Models.Events;
using AldeVel.Models.Settings;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Valvavel.Server.Roles.InputRole.Contract
{
    public abstract class BaseDataSource<T> : IDataSource where T : TypedSettings, new()
    {
        protected log4net.ILog log = log4net.LogManager.GetLogger(typeof(BaseDataSource<T>));
        public DataSource dataSource;
        
        protected System.Timers.Timer timer;
        protected IInputPlugin plugin;
        /// <summary>
        /// Set by DataSourceChanged when the refetch fails; timer_Elapsed clears it before each run
        /// and reads it afterwards to pick the retry interval.
        /// </summary>
        private bool error = false;
        private bool _isRunning = false;
        /// <summary>
        /// Maps a file's full path to the local time of its last failed upload or save; UploadFile
        /// skips any path that failed within the past hour.
        /// </summary>
        private Dictionary<string, DateTime> FailedMedia = new Dictionary<string, DateTime>();
        protected T dataSourceSettings = new T();
        protected string playlistUrl;
        protected DateTime timeWhenStartedWaitingForPlaylistReady = DateTime.MinValue;
        /// <summary>
        /// Media lists keyed by folder id. Every access locks the dictionary itself, because
        /// uploads, timer runs and event tasks can touch it from different threads.
        /// </summary>
        private Dictionary<int, List<Media>> folderContentCache = new Dictionary<int, List<Media>>();

        public abstract void SynchronizeData();

        /// <summary>
        /// ConnectionIdentifier is not set here; it must be assigned before Start or Update, since
        /// both look up the plugin's server connection by it. The connection created here is only
        /// opened later, by Init.
        /// </summary>
        public BaseDataSource(IInputPlugin plugin, DataSource dataSource)
        {
            this.plugin = plugin;
            this.dataSource = dataSource;
            this.Identifier = dataSource.Identifier;
            LoadSettings();
            this.ServerConnection = new ServerConnection("Datasource-" + dataSource.Name, true);
            
        }

        /// <summary>
        /// Init runs before the running flag is set and the timer is armed, so the first tick
        /// already has an open connection.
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

        public bool IsRunning
        {
            get
            {
                return _isRunning;
            }
        }

        private void StartTimer()
        {
            this.timer = new System.Timers.Timer();
            this.timer.Interval = 5000; // 5 seconds;
            // One-shot timer: timer_Elapsed re-arms it only after a run has finished, so runs
            // never overlap. The first run fires 5 s after start.
            this.timer.AutoReset = false;
            this.timer.Elapsed += new System.Timers.ElapsedEventHandler(this.timer_Elapsed);
            this.timer.Start();
        }

        private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                error = false;
                timer.Stop();
                Run();
            }
            finally
            {
                if (error)
                {
                    // For example, a SynchFrequency of 10 minutes gives 600000 ms after a normal
                    // run, while a failed run waits RetryOnErrorInterval instead.
                    timer.Interval = plugin.GetConfig().RetryOnErrorInterval.TotalMilliseconds;
                    log.Debug("Run failed. Next run scheduled after " + (timer.Interval / 1000) + " seconds");
                }
                else
                {
                    timer.Interval = dataSource.SynchFrequency.TotalMilliseconds;
                    log.Debug("Next run scheduled after " + dataSource.SynchFrequency.TotalSeconds + " seconds");
                }

                // A source stopped during the run is not restarted.
                if (IsRunning)
                    timer.Start();
            }
        }

        public virtual void BeforeRun()
        {
        }

        protected void Run()
        {
            BeforeRun();
            
            CheckServerEvents();
            
            SynchronizeData();
        }

        protected virtual void CheckServerEvents()
        {
        }

        /// <summary>
        /// Uses JSON serialization as a deep comparison. If the fetch throws, dataSource keeps its
        /// old value, so both strings match and the method returns early with error set; only a
        /// real difference restarts the source.
        /// </summary>
        protected virtual void DataSourceChanged()
        {
            var dataSourceStringBeforeUpdate = Newtonsoft.Json.JsonConvert.SerializeObject(dataSource);
            try
            {
                this.dataSource = plugin.ServerConnections.Find(a => a.Identifier == ConnectionIdentifier).GetResource<DataSource>(Identifier, true);
            }
            catch (Exception ex)
            {
                log.Warn("Failed to update datasource \"" + dataSource.Name + "\". Maybe connection to server is down?");
                log.Warn(ex);
                error = true;
            }
            var dataSourceStringAfterUpdate = Newtonsoft.Json.JsonConvert.SerializeObject(dataSource);
            if (dataSourceStringBeforeUpdate == dataSourceStringAfterUpdate)
            {
                return;
            }
            
            try
            {
                // A changed definition lets files that failed earlier be retried at once instead
                // of waiting out their hour.
                FailedMedia.Clear();
            }
            catch (Exception)
            {
            }
            log.Info("DataSource \"" + dataSource.Name + "\" updated from server.");
            // Teardown and rebuild order: drop the timer, copy the new settings into
            // dataSourceSettings, replace the server connection named after the possibly renamed
            // source, let the subclass Reset, then reopen the connection and arm a fresh timer.
            timer.Stop();
            timer = null;
            LoadSettings();
            ServerConnection.Stop();
            this.ServerConnection = new ServerConnection("Datasource-" + dataSource.Name, true);
            Reset();
            Init();
            StartTimer();
        }

        protected virtual void Reset()
        {
        }

        protected virtual void Init()
        {
            // Opens the connection using the URL of the plugin connection whose Identifier equals
            // ConnectionIdentifier, authenticating with the data source's own user name and
            // password.
            ServerConnection.Start(dataSource.Identifier, plugin.ServerConnections.Find(a => a.Identifier == ConnectionIdentifier).Url, dataSource.User.Username, dataSource.UserPassword);
        }

        public virtual void Stop()
        {
            // Cleared first so that the timer's finally block does not re-arm it and an upload
            // waiting on conversion aborts on its next poll.
            _isRunning = false;
            
            try
            {
                if (ServerConnection != null)
                {
                    ServerConnection.Stop();
                }
            }
            catch
            {
            }
            timer.Stop();
            Reset();
        }

        /// <summary>
        /// Returns the saved server media, or null when the upload is skipped or fails. A
        /// replaceMediaId of 0 uploads new media; any other id asks the server to replace that
        /// item.
        /// </summary>
        protected Media UploadFile(FileInfo file, MediaFolder folder, string md5checksum, int replaceMediaId = 0)
        {
            try
            {
                if (FailedMedia.ContainsKey(file.FullName))
                {
                    var failedTime = FailedMedia[file.FullName];
                    // Example: a failure recorded at 10:00 blocks retries while the clock shows
                    // earlier than 11:00; from 11:00 on the file is uploaded again.
                    if (failedTime.AddHours(1) > DateTime.Now)
                    {
                        log.Warn("Will NOT try to upload \"" + file.FullName + " since it have failed " + (int)DateTime.Now.Subtract(FailedMedia[file.FullName]).TotalMinutes + " minutes ago. Failed media will have to wait at least 1 hour.");
                        return null;
                    }
                }

                var folderPath = ServerConfiguration.Instance.StorageSettings.GetFolder(FOLDERS.Temp).FullName;
                // Uploads from a copy in the temp folder under a GUID name that keeps the
                // extension, so the source file can still change during upload; if copying fails,
                // the original is read directly.
                var filename = new FileInfo(Path.Combine(folderPath, Guid.NewGuid().ToString() + file.Extension));
                try
                {
                    file.CopyTo(filename.FullName);
                }
                catch (Exception ex)
                {
                    log.Warn("Failed to copy \"" + file.FullName + "\" to \"" + filename.FullName + "\" with exception " + ex);
                    filename = file;
                }

                Media media = new Media()
                {
                    Name = file.Name,
                    Path = file.FullName,
                    Folder = folder,
                    MediaType = MediaTypes.Video,
                };

                Media mediaResult = null;

                try
                {
                    using (System.IO.FileStream stream = System.IO.File.OpenRead(filename.FullName))
                    {
                        mediaResult = this.ServerConnection.UploadMedia(stream, media, false, replaceMediaId);
                    }
                }
                catch (Exception ex)
                {
                    log.Warn("Failed to upload media with error:", ex);
                }
                // Only the temp copy is deleted, never the source file.
                if (filename.FullName != file.FullName)
                {
                    filename.Delete();
                }

                if (mediaResult == null)
                {
                    log.Warn("Failed to upload file: " + file.Name + ". Got no media items in return.");
                    // The server state is unknown after a failed upload, so every cached folder
                    // listing is dropped and refetched on next use.
                    lock (folderContentCache)
                    {
                        folderContentCache.Clear();
                    }
                    return null;
                }

                // Polls every 5 s while the server converts the media, for at most 20 minutes.
                // Both the stop and timeout exceptions fall through to the outer catch, which
                // records the file as failed and returns null.
                var timeout = DateTime.UtcNow.AddMinutes(20);
                while (mediaResult.MediaStatus == MediaStatuses.Waiting)
                {
                    if (!IsRunning)
                    {
                        throw new Exception("Aborting media upload since datasource is stopped");
                    }
                    if (DateTime.UtcNow > timeout)
                    {
                        throw new System.TimeoutException("Failed to convert file " + mediaResult.Name);
                    }
                    mediaResult = this.ServerConnection.GetResource<Media>(mediaResult.Id);
                    if (mediaResult == null)
                    {
                        log.Warn("Media is missing on server");
                        return null;
                    }
                    log.Debug("Waiting for media \"" + mediaResult.Name + "\" to finish converting on server...");
                    System.Threading.Thread.Sleep(5 * 1000);
                }

                // The tag, data source settings and checksum are set on the local object and only
                // reach the server through the SaveResource call below.
                SetSyncTag(mediaResult);

                ApplyDataSourceSettingsToNewMedia(mediaResult);

                SetMetaData(mediaResult, md5checksum);

                try
                {
                    this.ServerConnection.SaveResource(mediaResult, "");
                    lock (folderContentCache)
                    {
                        if (folderContentCache.ContainsKey(folder.Id))
                        {
                            // A cached listing for the folder gains the new item, so later name
                            // lookups find it without refetching.
                            folderContentCache[folder.Id].Add(mediaResult);
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Warn("Failed to save media item \"" + mediaResult.Name + "\". Got following error: " + ex);
                    // Returns whatever the server now holds, which may be null, and marks the file
                    // as failed so it is not uploaded again within the hour.
                    mediaResult = this.ServerConnection.GetResource<Media>(mediaResult.Id);

                    if (mediaResult == null)
                    {
                        log.Warn("Could not find media \"" + file.Name + "\" or its read only");
                    }

                    log.Warn("Will add this file to ignore list to avoid filling Valvavel Media Library");
                    FailedMedia[file.FullName] = DateTime.Now;
                }
                return mediaResult;
            }
            catch (Exception ex)
            {
                log.Warn("Failed to update file \"" + file.FullName + "\" with error:" + ex);
                FailedMedia[file.FullName] = DateTime.Now;
                return null;
            }
        }

        private void SetMetaData(Media media, string md5checksum)
        {
            // An existing checksum is kept, so the value reflects the first upload that set it.
            if (media.MetaData != null)
            {
                if (!media.MetaData.HasValue("OriginalMd5Checksum"))
                {
                    media.MetaData.SetValue("OriginalMd5Checksum", md5checksum);
                }
            }
        }

        protected virtual void ApplyDataSourceSettingsToNewMedia(Media media)
        {
        }

        /// <summary>
        /// Tags are a comma-separated string: null becomes "SYNCED", and "news" becomes
        /// "news,SYNCED". The check is a substring match, so any tag that contains SYNCED counts as
        /// present.
        /// </summary>
        private static void SetSyncTag(Media firstItem)
        {
            if (firstItem.Tags == null)
            {
                firstItem.Tags = "";
            }
            if (!firstItem.Tags.Contains("SYNCED"))
            {
                if (!string.IsNullOrEmpty(firstItem.Tags))
                {
                    firstItem.Tags += ",";
                }
                firstItem.Tags += "SYNCED";
            }
        }

        /// <summary>
        /// Matches the file to media by case-insensitive name, and re-uploads only when the file
        /// was written after the media was created. Example: media created at 09:00 and a file
        /// written at 09:30 cause an upload; a file written at 08:59 is left alone.
        /// </summary>
        protected void UpdateFile(FileInfo file, MediaFolder folder, string md5checksum)
        {
            var mediaItems = GetMediaItemsInSynchFolder(folder.Id);
            var matchingMediaItems = mediaItems.Find(a => a.Name.ToLower() == file.Name.ToLower());
            if (file.LastWriteTime <= matchingMediaItems.CreatedDate)
            {
                return;
            }

            UpdateFile(file, matchingMediaItems, folder, md5checksum);
        }

        protected string CalculateMd5(FileInfo file)
        {
            try
            {
                using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
                {
                    using (FileStream stream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        // Produces 32 lowercase hex characters without dashes.
                        return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Warn("Failed to calculate md5 with error: " + ex);
                // On a read failure it returns a fresh GUID string, which differs on every call
                // and never has the 32-character hex form above.
                return Guid.NewGuid().ToString();
            }
        }

        /// <summary>
        /// A null match does nothing. Any failure, whether thrown or returned as null, clears the
        /// whole folder cache.
        /// </summary>
        protected void UpdateFile(FileInfo file, Media matchingMediaItem, MediaFolder folder, string md5checksum)
        {
            if (matchingMediaItem != null)
            {
                Media updatedMedia = null;
                try
                {
                    updatedMedia = UploadFile(file, folder, md5checksum, matchingMediaItem.Id);
                }
                catch (Exception ex)
                {
                    log.Warn("Failed to update file. " + ex);
                    lock (folderContentCache)
                    {
                        log.Info("Upload failed -> Clearing local folder/media cache");
                        folderContentCache.Clear();
                    }
                }
                if (updatedMedia == null)
                {
                    lock (folderContentCache)
                    {
                        log.Info("Upload failed -> Clearing local folder/media cache");
                        folderContentCache.Clear();
                    }
                    return;
                }
                log.Info("Replacing file " + matchingMediaItem.Name + " (id:" + matchingMediaItem.Id + ") with the new uploaded file " + updatedMedia.Name + " (id:" + updatedMedia.Id + ")");


                lock (folderContentCache)
                {
                    if (folderContentCache.ContainsKey(folder.Id))
                    {
                        log.Info("Removing mediaitem " + matchingMediaItem.Id + " from local folder/media cache");
                        // The old id is removed; the new item has already been added to the cached
                        // list by UploadFile when the folder was cached.
                        folderContentCache[folder.Id].RemoveAll(a => a.Id == matchingMediaItem.Id);
                    }
                }
            }
        }

        protected void DeleteFile(Media mediaItem, MediaFolder folder, bool force = false)
        {
            try
            {
                this.ServerConnection.DeleteResource<Media>(mediaItem.Id, force);
                lock (folderContentCache)
                {
                    if (folderContentCache.ContainsKey(folder.Id))
                    {
                        folderContentCache[folder.Id].RemoveAll(a => a.Id == mediaItem.Id);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Warn("Failed to delete media item \"" + mediaItem.Name + "\" with error " + ex);
                lock (folderContentCache)
                {
                    // After a failed delete only this folder's listing is dropped, so its next
                    // read refetches from the server.
                    folderContentCache.Remove(folder.Id);
                }
            }
        }

        /// <summary>
        /// Returns the cached List instance itself, so changes a caller makes to it change the
        /// cache too. A null Media result is not cached and is returned as null.
        /// </summary>
        protected List<Media> GetMediaItemsInSynchFolder(int folderId)
        {
            lock(folderContentCache)
            {
                if (folderContentCache.ContainsKey(folderId))
                {
                    log.Debug("Found media list in folder cache, will use it");
                    return folderContentCache[folderId];
                }
            }

            // Fetched outside the lock so a slow server call doesn't block other cache users. The
            // media list is expanded with children and metadata; another thread may have cached
            // this folder in the meantime.
            var folderOnServer = this.ServerConnection.GetResource<MediaFolder>(folderId, false, "?$expand=Media($expand=Children,MetaData)");

            lock (folderContentCache)
            {
                if (folderOnServer.Media != null)
                {
                    // Overwrites any listing stored by another thread in the meantime.
                    folderContentCache[folderId] = folderOnServer.Media;
                }
                else
                {
                    log.Warn("Failed to search media library, got no result. Please check the server log for errors.");
                }
            }
            return folderOnServer.Media;
        }

        public string Identifier { get; set; }

        public IServerConnection ServerConnection { get; set; }

        public DateTime LastSeen { get; set; }

        public void Update()
        {
            this.DataSourceChanged();
        }

        public string ConnectionIdentifier { get; set; }

        /// <summary>
        /// Runs the handler on the thread pool so the caller returns at once; the handler can
        /// therefore run at the same time as a timer-driven run. Event types other than the two
        /// handled here are ignored, and exceptions are logged rather than rethrown.
        /// </summary>
        public void AddNewEvent(DataSourceEvent dataSourceEvent)
        {
            var type = dataSourceEvent.EventType;
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    if (type == DataSourceEventTypes.DataSourceChanged)
                    {
                        log.Info("DataSource Changed Event received");
                        this.DataSourceChanged();
                    }

                    else if (type == DataSourceEventTypes.SynchNow)
                    {
                        log.Info("Sync Now Event received");
                        this.SynchronizeData();
                    }
                }
                catch (Exception ex)
                {
                    log.Warn("Failed to run event (" + type + ") with exception: " + ex);
                }
            });
        }
    }
}
