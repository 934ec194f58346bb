using System;
using System.IO;
using System.Linq;
using AldeVel.Models;
using SolreVan.Contract;

namespace Valvavel.Server.Plugins.SynchronizedFolder
{
    /// <summary>
    /// Brings the media folder of the data source in line with the files under Path: a new file is
    /// uploaded, a file whose md5 differs from the one stored with its media item and that was
    /// written since replaces it, and a media item with no file of its name is deleted.
    /// </summary>
    public class SynchronizedFolderDataSource : BaseDataSource<SynchronizedFolderSettings>
    {
        public const string Md5MetaData = "OriginalMd5Checksum";

        private readonly object _syncLock = new object();

        public SynchronizedFolderDataSource(IInputPlugin plugin, DataSource dataSource) : base(plugin, dataSource)
        {
        }

        public override void SynchronizeData()
        {
            lock (_syncLock)
            {
                try
                {
                    Synchronize();
                }
                catch (Exception e)
                {
                    _log.Warn("Failed to synchronize data source \"" + dataSource.Name + "\" with error: " + e);
                    plugin.AddLogEvent(dataSource.Identifier, "Failed to synchronize folder: " + e.Message);
                }
            }
        }

        private void Synchronize()
        {
            var directory = new DirectoryInfo(dataSourceSettings.Path ?? "");
            var folder = dataSource.MediaLibraryFolder;
            if (String.IsNullOrEmpty(dataSourceSettings.Path) || !directory.Exists)
            {
                _log.Warn("Data source \"" + dataSource.Name + "\" has no folder at \"" + dataSourceSettings.Path + "\"");
                plugin.AddLogEvent(dataSource.Identifier, "Folder \"" + dataSourceSettings.Path + "\" does not exist");
                return;
            }

            var mediaItems = GetMediaItemsInSynchFolder(folder.Id).ToList();
            var files = directory.GetFiles();
            int uploaded = 0, changed = 0, deleted = 0;
            foreach (var file in files)
            {
                var md5 = CalculateMd5(file);
                var mediaItem = mediaItems.Find(a => String.Equals(a.Name, file.Name, StringComparison.OrdinalIgnoreCase));
                if (mediaItem == null)
                {
                    if (UploadFile(file, folder, md5) != null) uploaded++;
                }
                else if (md5 != mediaItem.MetaData?.GetSetting(Md5MetaData)?.Value && file.LastWriteTime > mediaItem.CreatedDate)
                {
                    // The time check keeps an item just uploaded, whose md5 the cached list lacks.
                    UpdateFile(file, mediaItem, folder, md5);
                    changed++;
                }
            }
            foreach (var mediaItem in mediaItems.Where(m => !files.Any(f => String.Equals(f.Name, m.Name, StringComparison.OrdinalIgnoreCase))))
            {
                DeleteFile(mediaItem, folder);
                deleted++;
            }

            plugin.AddLogEvent(dataSource.Identifier, $"Synchronized {files.Length} files from \"{directory.FullName}\": {uploaded} uploaded, {changed} changed, {deleted} deleted");
        }
    }
}
