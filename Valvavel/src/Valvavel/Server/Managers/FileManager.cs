/*
 * Keeps the server's working folders in order: on construction it creates the temp, playlist and
 * template folders and clears out leftovers, and each call to Run makes one pass of housekeeping.
 * A pass cleans old temp entries once per configured interval, and when the configured action asks
 * for it, deletes the least recently accessed media files across all sites until enough disk space
 * is free. The public IsRunning flag is shared by every step, and Stop clears it. Each step and
 * each loop checks the flag, so a pass in progress ends at its next check instead of running to
 * the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Valvavel.Server.Configuration;
using Valvavel.Utils;

namespace Valvavel.Server.Managers
{
    public class FileManager
    {
        public ServerConfiguration config;
        public Contracts.Server.IServerConnection serverConnection;

        /// <summary>
        /// Only RemoveOldMediaFiles makes CleanFiles delete anything; Skip and any other value
        /// leave the media folders alone.
        /// </summary>
        private CleanupActions cleanupAction;
        private log4net.ILog log = log4net.LogManager.GetLogger(typeof(FileManager));

        /// <summary>
        /// Starting at the current time makes the first media cleanup wait one full
        /// MediaFolderCleanInterval after construction.
        /// </summary>
        private DateTime cleanFilesLastRun = DateTime.UtcNow;
        /// <summary>
        /// Starting at MinValue makes the temp cleanup due on the very first Run, since MinValue
        /// plus any positive interval is already in the past.
        /// </summary>
        private DateTime cleanTempFiles = DateTime.MinValue;

        public bool IsRunning = true;
        private Random random = new Random();

        private DateTime LastLogTime = DateTime.Now;

        public FileManager(Contracts.Server.IServerConnection serverConnection, ServerConfiguration config, CleanupActions cleanupAction)
        {
            this.serverConnection = serverConnection;
            this.config = config;
            this.cleanupAction = cleanupAction;
            InitDirectories();
        }

        /// <summary>
        /// Runs once from the constructor, so the folders exist before any pass. Only top-level
        /// files in Temp are deleted here; subdirectories are left for CleanTemp. A file that
        /// cannot be deleted is logged and skipped, so construction does not fail on it.
        /// </summary>
        private void InitDirectories()
        {
            DirectoryInfo tempDir = config.StorageSettings.GetFolder(FOLDERS.Temp);
            if (!tempDir.Exists)
                tempDir.Create();

            foreach (var file in tempDir.GetFiles())
            {
                try
                {
                    file.Delete();
                }
                catch (Exception ex)
                {
                    log.Warn("Failed to delete old temp file " + file.FullName + " with exception: " + ex);
                }
            }

            tempDir = config.StorageSettings.GetFolder(FOLDERS.Playlist);
            if (!tempDir.Exists)
                tempDir.Create();

			DirectoryInfo Templates = config.StorageSettings.GetFolder(FOLDERS.Templates);
            if (!Templates.Exists)
                Templates.Create();

            // Only files whose extension is exactly ".xml" are removed; the comparison is
            // case-sensitive, so "a.XML" is kept.
            foreach (var file in Templates.GetFiles())
            {
                try
                {
                    if (file.Extension == ".xml")
                    {
                        log.Debug("Deleting temp file : " + file.FullName);
                        file.Delete();
                    }
                }
                catch (Exception ex)
                {
                    log.Warn("Failed to delete old temp file " + file.FullName + " with exception: " + ex);
                }
            }
        }

        public void Start()
        {
            IsRunning = true;
        }

        public void Stop()
        {
            DateTime start = DateTime.Now;
            log.Info("Stop FileManager");
            IsRunning = false;
            log.Info("File Manager stopped in " + DateTime.Now.Subtract(start).ToString());
        }


        /// <summary>
        /// The IsRunning check before each step lets Stop skip the steps not yet started. An
        /// exception from one step is logged and ends this pass, so the later steps wait for the
        /// next call.
        /// </summary>
        public void Run()
        {
            try
            {
                if (IsRunning)
                {
                    ManageDownloads();
                }

                if (IsRunning)
                {
                    CleanFiles();
                }

                if (IsRunning)
                {
                    CleanTemp();
                }
            }
            catch (Exception ex)
            {
                log.Warn("Failed to execute file manager command with exception: " + ex);
            }
        }

        private void ManageDownloads()
        {
        }

        private void CleanTemp()
        {
            // The interval is measured from the end of the previous successful clean, because
            // cleanTempFiles is only updated after both folders are scanned; a failure part way
            // leaves it unchanged, and the clean is tried again on the next Run.
            if (cleanTempFiles.Add(config.StorageSettings.TempFolderCleanInterval) <= DateTime.UtcNow)
            {
                log.Info("Scan temp folders and remove old entries");

                DirectoryInfo www = config.StorageSettings.GetFolder(FOLDERS.Temp);
                DirectoryInfo templates = config.StorageSettings.GetFolder(FOLDERS.Templates);
                log.Info("Clean Temp: Check folder " + www.FullName);

                foreach (var item in www.GetDirectories())
                {
                    if (IsRunning)
                    {
                        RemoveDirectoryWithFiles(item);
                    }
                }

                // File ages use local time because FileInfo.LastWriteTime is local. For example,
                // with a keep time of 2 hours, a file last written at 10:00 is deleted by a run at
                // 12:00 or later.
                DateTime now = DateTime.Now;
                foreach (var item in www.GetFiles())
                {
                    if (IsRunning)
                    {
                        if (item.LastWriteTime.Add(config.StorageSettings.TempFilesKeepTime) <= now)
                        {
                            try
                            {
                                log.Debug("Removing temp file \"" + item.FullName + "\"");
                                item.Delete();
                            }
                            catch (Exception e)
                            {
                                log.Warn("Failed to delete file " + item.FullName);
                                log.Debug("", e);
                            }
                        }
                    }
                }

                log.Info("Clean Temp: Check folder " + templates.FullName);
                // No flag check is needed here, because RemoveDirectoryWithFiles checks IsRunning
                // itself.
                foreach (var item in templates.GetDirectories())
                {
                    RemoveDirectoryWithFiles(item);
                }
                cleanTempFiles = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// A directory is judged by its own LastWriteTime against TempFilesKeepTime, and when it is
        /// old enough it is deleted with all of its content. Failures are logged and swallowed so
        /// one locked folder does not stop the scan.
        /// </summary>
        private void RemoveDirectoryWithFiles(DirectoryInfo dir)
        {
            if (IsRunning)
            {
                if (dir.LastWriteTime.Add(config.StorageSettings.TempFilesKeepTime) <= DateTime.Now)
                {
                    try
                    {
                        log.Debug("Removing temp dir \"" + dir.FullName + "\"");
                        Tools.Files.ForceDeleteDirectory(dir);
                    }
                    catch (Exception e)
                    {
                        log.Warn("Failed to delete folder " + dir.FullName);
                        log.Debug("", e);
                    }
                }
            }
        }

        public void CleanFiles()
        {
            // The interval is measured from the end of the last completed pass, since
            // cleanFilesLastRun is set only at the end of this block.
            if (cleanFilesLastRun.Add(config.StorageSettings.MediaFolderCleanInterval) <= DateTime.UtcNow)
            {
                log.Info("Remove obsolete files from media folder");

                List<FileInfo> files = new List<FileInfo>();

                if (cleanupAction != CleanupActions.Skip)
                {
                    if (cleanupAction == CleanupActions.RemoveOldMediaFiles)
                    {
                        // The drive is taken from the text before the first colon of the Www
                        // folder path, so for example a Www folder on D:\ gives the drive "D".
                        var driveLetter = ServerConfiguration.Instance.StorageSettings.GetFolder(FOLDERS.Www).FullName.Split(':')[0];

                        DriveInfo driveInfo = new DriveInfo(driveLetter);
                        if (driveInfo != null)
                        {
                            long currentTotalAvailableFreeSpace = driveInfo.AvailableFreeSpace;
                            // Integer division by 1024*1024 truncates to whole megabytes.
                            log.Info("Available space on " + driveLetter + ": is " + currentTotalAvailableFreeSpace / (1024 * 1024) + "Mb");
                            // remove a little extra to get a more stable number (remove) for continuing filling up the 
                            // disk space with additional files..
                            double freePct = Math.Round(currentTotalAvailableFreeSpace * 100.0 / driveInfo.TotalSize);
                            if (freePct < ServerConfiguration.Instance.StorageSettings.FreeSpaceThreshold)
                            {
                                log.Warn("Only " + freePct + "% free disk space is available, and threshold for delete is " + ServerConfiguration.Instance.StorageSettings.FreeSpaceThreshold + "%, will therefore remove old files");

                                // The target sits 2 points above the threshold, so one cleanup
                                // leaves some room before the next one is triggered. Example:
                                // threshold 10 on a 1000 GB drive gives a target of 120 GB free.
                                double minBytesAvailableSpace = ((ServerConfiguration.Instance.StorageSettings.FreeSpaceThreshold + 2) / 100.0) * driveInfo.TotalSize;
                                log.Warn("Will remove old files until available space is " + minBytesAvailableSpace / (1024 * 1024) + "Mb");
                                // Every site's "media" subfolder is gathered into one list. A site
                                // folder without one makes GetFiles throw; that ends this pass in
                                // Run's catch before cleanFilesLastRun is set, so the whole
                                // cleanup is tried again on the next Run.
                                var siteDirs = ServerConfiguration.Instance.StorageSettings.GetFolder(FOLDERS.Sites).GetDirectories();
                                List<FileInfo> filesInMedia = new List<FileInfo>();
                                foreach (var siteDir in siteDirs)
                                {
                                    filesInMedia.AddRange(new DirectoryInfo(Path.Combine(siteDir.FullName, "media")).GetFiles("*", SearchOption.TopDirectoryOnly));
                                }
                                // Ascending LastAccessTime puts the files that have gone unused
                                // longest first, and the loop always takes the file at index 0.
                                filesInMedia = filesInMedia.OrderBy(a => a.LastAccessTime).ToList();
                                // The loop ends when the counted space reaches the target, when no
                                // files are left, or through the break when Stop has cleared
                                // IsRunning.
                                while (currentTotalAvailableFreeSpace < minBytesAvailableSpace && filesInMedia.Count > 0)
                                {
                                    if (IsRunning)
                                    {
                                        try
                                        {
                                            var length = filesInMedia[0].Length;
                                            log.Info("Removing file \"" + filesInMedia[0].Name + "\" from media folder to free space. File will be downloaded again if needed.");
                                            Tools.Files.ForceDeleteDirectory(filesInMedia[0]);
                                            // Free space is counted up from the lengths of the
                                            // files deleted, not read again from the drive.
                                            currentTotalAvailableFreeSpace += length;
                                            filesInMedia.RemoveAt(0);
                                        }
                                        catch (Exception e)
                                        {
                                            log.Warn("Failed to delete file with error: " + e);
                                            // A file that cannot be deleted is skipped, not retried.
                                            filesInMedia.RemoveAt(0);
                                        }
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                // This warning is logged whenever the loop ends short of the
                                // target, whether the list ran out or the pass was stopped.
                                if (currentTotalAvailableFreeSpace < minBytesAvailableSpace)
                                {
                                    log.Warn("Failed to free up disk space, all files removed in media folder but still not enough disk space!");
                                }
                                else
                                {
                                    log.Info("Successfully free up disk space");
                                }
                            }
                        }
                        else
                        {
                            log.Warn("Could not get valid drive info from path \"" + ServerConfiguration.Instance.StorageSettings.Running + "\"");
                        }
                    }
                }

                foreach (var file in files)
                {
                    if (IsRunning)
                    {
                        log.Info("Delete " + file.Name + " and check www/media for converted files to delete");
                        string compareName = file.Name.Substring(0, file.Name.IndexOf(file.Extension));
                        log.Info("Checking www/media for converted files to delete");

                        log.Info("Checking www/media for published files to delete");

                        file.Delete();
                    }
                }
                // The timestamp is set even when the action is Skip or the disk had enough space,
                // so the free space is checked at most once per interval.
                cleanFilesLastRun = DateTime.UtcNow;
            }
        }

        private static string LOCK = "LOCK";
    }
}
