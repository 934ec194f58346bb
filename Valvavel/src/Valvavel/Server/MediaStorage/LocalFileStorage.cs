/*
 * Keeps media on the local disk under the configured Www folder as an ICoreMediaStorage. Most
 * paths come from GetLocalFile, which takes the relative path AzureBlobStorage.GetUrl builds for
 * an identifier, extension, site and category, turns its slashes into backslashes and roots it in
 * the Www folder, so the local layout follows the blob URL layout. The add, copy, move, rename and
 * delete members resolve their files that way, while the folder members call GetUrl with an empty
 * extension to reach a folder. GetMediaUrl serves the same relative path over HTTP under
 * "/server". Most failures are logged rather than thrown, and bool results report whether a move,
 * rename or copy took place.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Auth;
using Valvavel.Server.Configuration;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Net.Mime;
using AldeVel.Services;

namespace Valvavel.Server.MediaStorage
{
    /// <summary>
    /// Its static logger is shared by every instance and by the static GetLocalFile.
    /// </summary>
    class LocalFileStorage : AldeVel.Services.ICoreMediaStorage
    {
        protected static log4net.ILog log = log4net.LogManager.GetLogger(typeof(LocalFileStorage));


        /// <summary>
        /// Copies sourceFile to the storage path of the identifier, replacing any file already
        /// there. If the source already is that path it returns at once. A failed delete of the old
        /// target is only logged, because File.Copy is called with overwrite set to true right
        /// after.
        /// </summary>
        public void AddFile(string identifier, string extension, string siteIdentifier, AldeVel.Services.MediaStorageCategories category, FileInfo sourceFile)
        {
            var localFile = GetLocalFile(identifier, extension, siteIdentifier, category);

            if (localFile.Exists)
            {
                // Without this check the delete below would remove the source file itself before
                // it could be copied.
                if (localFile.FullName == sourceFile.FullName)
                {
                    return;
                }

                try
                {
                    localFile.Delete();
                }
                catch (Exception ex)
                {
                    log.Warn("Failed to delete file " + ex);
                }
            }
            
            // The copy is retried five times after the first failure, so it makes at most six
            // attempts. Trace: first failure, 5 > 0, the counter becomes 4 and t = 1 is logged;
            // fifth failure, 1 > 0, the counter becomes 0 and t = 5; sixth failure, 0 > 0 is false
            // and the exception is rethrown.
            int copyAttemptsLeft = 5;
            while (true)
            {
                try
                {
                    File.Copy(sourceFile.FullName, localFile.FullName, true);
                }
                catch (Exception ex)
                {
                    if (copyAttemptsLeft-- > 0)
                    {
                        log.Warn($"Failed (t= {5 - copyAttemptsLeft}) to copy file \"{sourceFile.FullName}\" to \"{localFile.FullName}\" with exception: {ex}");
                        // Waits between 500 and 999 ms, since Next(500) returns 0 to 499.
                        Thread.Sleep(500 + new Random().Next(500));
                        continue;
                    }
                    else
                        throw;
                }
                // Reached only when File.Copy did not throw.
                break;
            }
            
            log.Info("File (" + sourceFile.FullName + ") copied to server media folder (" + localFile.FullName + ").");
        }
        /// <summary>
        /// Deletes each file in sites/&lt;siteIdentifier&gt;/media under the Www folder whose name
        /// begins with the given text. A null site throws before anything is deleted. A missing
        /// media folder is created, so the search below finds nothing instead of failing. A file
        /// that cannot be deleted is logged and the loop goes on.
        /// </summary>
        public void DeleteFilesWithNameStartingWith(string beginningOfName, string siteIdentifier)
        {
            string wwwFolder = ServerConfiguration.Instance.StorageSettings.GetFolder(FOLDERS.Www).FullName;
            if (siteIdentifier != null)
            {
                var subFolder = new DirectoryInfo(Path.Combine(wwwFolder, "sites", siteIdentifier, "media"));

                if (!subFolder.Exists)
                    subFolder.Create();

                wwwFolder = subFolder.FullName;
            }
            else
                throw new Exception("SiteIdentifier must be set for DeleteFilesWithNameStartingWith");

            var folder = new DirectoryInfo(wwwFolder);

            // The "prefix*" pattern is a wildcard match on the top folder only; subfolders are not
            // searched.
            foreach (var subFile in folder.GetFiles(beginningOfName + "*"))
            {
                log.Info("Removing local file " + subFile);
                try
                {
                    subFile.Delete();
                }
                catch (Exception ex)
                {
                    log.Error("Failed to remove media file, tried this path: " + subFile + " and got this exception: " + ex);
                }
            }
        }
        /// <summary>
        /// Deletes the stored file if present. An IOException is logged as a file in use, to be
        /// removed by a cleanup task later, and any other exception is logged as an error; neither
        /// is rethrown, so the prefix delete below still runs.
        /// </summary>
        public void DeleteFile(string identifier, string extension, string siteIdentifier, AldeVel.Services.MediaStorageCategories category)
        {
            var localFile = GetLocalFile(identifier, extension, siteIdentifier, category);
            if (localFile.Exists)
            {
                log.Info("Removing local " + category + " file " + localFile);
                try
                {
                    localFile.Delete();
                }
                catch(Exception ex)
                {
                    var ioEx = ex as IOException;
                    if (ioEx != null)
                    {
                       log.Info("Could not remove file " + localFile.Name + " since its in use. File will be deleted by cleanup task later");
                    }
                    else
                    {
                        log.Error("Failed to remove " + category + " file, tried this path: " + localFile + " and got this exception: " + ex);
                    }
                }
            }

            // For media, files named after the identifier plus an underscore are removed too:
            // identifier "abc" also removes "abc_small.png" from the site's media folder.
            if (category == AldeVel.Services.MediaStorageCategories.Media)
            {
                DeleteFilesWithNameStartingWith(identifier + "_", siteIdentifier);
            }
        }

        /// <summary>
        /// Resolves the local FileInfo for a stored item and creates its parent folder if it is
        /// missing. A null site throws. Since the folder is created here, callers can copy or move
        /// into the result without checking. Members that only ask questions, such as Exist and
        /// GetLastWriteTime, can create folders as a side effect.
        /// </summary>
        public static FileInfo GetLocalFile(string identifier, string extension, string siteIdentifier, AldeVel.Services.MediaStorageCategories category)
        {
            if (siteIdentifier == null)
            {
                throw new Exception("SiteIdentifier can no longer be null");
            }
            var root = ServerConfiguration.Instance.StorageSettings.GetFolder(FOLDERS.Www).FullName;

            // The leading separator is trimmed because Path.Combine treats a second path starting
            // with a backslash as rooted and would drop the Www root. If GetUrl gave "/a/b/x.png",
            // this yields "a\b\x.png", which is then joined under the root.
            var url = AzureBlobStorage.GetUrl(identifier, extension, siteIdentifier, category).Replace("/", "\\").TrimStart('\\');
            
            var localFile = new FileInfo(Path.Combine(root, url));

            if(!localFile.Directory.Exists)
            {
                log.Info("Creating folder \"" +localFile.Directory.FullName+ "\"");
                localFile.Directory.Create();
            }

            return localFile;
        }

        /// <summary>
        /// Returns an open read stream that the caller must dispose, or null when no file exists.
        /// </summary>
        public Stream GetFile(string identifier, string extension, string siteIdentifier, AldeVel.Services.MediaStorageCategories category)
        {
            var localFile = GetLocalFile(identifier, extension, siteIdentifier, category);

            if (localFile.Exists)
                return localFile.OpenRead();

            return null;
        }
        public FileInfo GetLocalFileInfo(string identifier, string extension, string siteIdentifier, AldeVel.Services.MediaStorageCategories category)
        {
            return GetLocalFile(identifier, extension, siteIdentifier, category);
        }

        public Stream GetFile(string identifier, string extension, AldeVel.Services.MediaStorageCategories category)
        {
            return GetFile(identifier, extension, null, category);
        }

        public string GetMediaUrl(string identifier, string extension, string siteIdentifier, AldeVel.Services.MediaStorageCategories category)
        {
            string host = ServerConfiguration.Instance.ServerSettings.HostName;
            if (SolreVan.Managers.ThreadRequest.RequestUrl != null)
            {
                var requestUri = new Uri(SolreVan.Managers.ThreadRequest.RequestUrl);
                if (requestUri.Host != "localhost" && requestUri.Host != "localtest.me" && requestUri.Host != "127.0.0.1")
                {
                    host = requestUri.Host;
                }
            }

            return "http://" + host + "/server" + AzureBlobStorage.GetUrl(identifier, extension, siteIdentifier, category);
        }


        /// <summary>
        /// Goes through GetLocalFile, so a missing file yields FileInfo's default time rather than
        /// an exception.
        /// </summary>
        public DateTime GetLastWriteTime(string identifier, string extension, string siteIdentifier, AldeVel.Services.MediaStorageCategories category)
        {
            return GetLocalFile(identifier, extension, siteIdentifier, category).LastWriteTime;
        }
        public bool Exist(string identifier, string extension, string siteIdentifier, AldeVel.Services.MediaStorageCategories category)
        {
            return GetLocalFile(identifier, extension, siteIdentifier, category).Exists;
        }

        /// <summary>
        /// Folder URLs are not provided by this storage; callers get NotImplementedException.
        /// </summary>
        public string GetFolderUrl(AldeVel.Services.MediaStorageCategories category)
        {
            throw new NotImplementedException("not supported by local file storage");
        }
        /// <summary>
        /// Copies one file into Www/&lt;folder&gt;, creating the folder and overwriting a file of
        /// the same name, without the retries of the other AddFile.
        /// </summary>
        public void AddFile(FileInfo sourceFile, string folder)
        {
            var destinationFolder = new DirectoryInfo(Path.Combine(ServerConfiguration.Instance.StorageSettings.GetFolder(Valvavel.Server.Configuration.FOLDERS.Www).FullName, folder));
            if (!destinationFolder.Exists) destinationFolder.Create();
            sourceFile.CopyTo(Path.Combine(destinationFolder.FullName, sourceFile.Name), true);
        }

        public string GetRootFolderUrl(bool relativePath)
        {
            throw new NotImplementedException("not supported by local file storage");
        }

        /// <summary>
        /// Copies a whole directory tree into a folder named after the identifier, beside where the
        /// media file of that identifier would be; the category argument is not used for the path.
        /// Subfolders are made first, then every file is copied with overwrite. Paths are mapped by
        /// replacing the source root text: with source "...\w" and a file "...\w\js\a.js", the copy
        /// goes to "&lt;destination&gt;\js\a.js".
        /// </summary>
        public void AddFolder(string identifier, string extension, string siteIdentifier, AldeVel.Services.MediaStorageCategories category, DirectoryInfo sourceFolder)
        {
            var destination = new DirectoryInfo(Path.Combine(GetLocalFile(identifier, extension, siteIdentifier, AldeVel.Services.MediaStorageCategories.Media).Directory.FullName, identifier));
            foreach (var folder in Directory.GetDirectories(sourceFolder.FullName, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(folder.Replace(sourceFolder.FullName, destination.FullName));
            }

            // Needed when the source has no subfolders, since the loop above then creates nothing.
            if (!destination.Exists) destination.Create();

            foreach (var files in Directory.GetFiles(sourceFolder.FullName, "*.*", SearchOption.AllDirectories))
            {
                File.Copy(files, files.Replace(sourceFolder.FullName, destination.FullName), true);
            }
        }

        /// <summary>
        /// Renames a media file within one site. It returns false if the old file is missing. An
        /// existing target is deleted first, with a warning. If the move throws, it copies instead
        /// and still returns true, leaving the old file to a cleaning job. An exception from that
        /// copy leaves the method.
        /// </summary>
        public bool RenameMedia(string identifier, string extension, string siteIdentifier, string newIdentifier, string newExtension)
        {
            var destinationFile = GetLocalFile(identifier, extension, siteIdentifier, AldeVel.Services.MediaStorageCategories.Media);

            if (!destinationFile.Exists)
            {
                var message = "Tried to change identifier but could not find mediafile at " + destinationFile.FullName;
                log.Warn(message);
                return false;
            }

            var newDestinationFile = GetLocalFile(newIdentifier, newExtension, siteIdentifier, AldeVel.Services.MediaStorageCategories.Media);

            try
            {
                if (newDestinationFile.Exists)
                {
                    log.Warn("Resulting file \"" + newDestinationFile.FullName + "\" already exist, will replace it.");
                    newDestinationFile.Delete();
                }

                log.Info("Moving file \"" + destinationFile.FullName + "\" to \"" + newDestinationFile.FullName + "\"");
                destinationFile.MoveTo(newDestinationFile.FullName);
            }
            catch (Exception)
            {
                log.Warn("Failed to move media file from \"" + destinationFile.FullName + "\" to \"" + newDestinationFile.FullName + "\", will try copy instead. The old file will be removed anyway (in the cleaning job)");
                destinationFile.CopyTo(newDestinationFile.FullName);
            }

            return true;
        }

		/// <summary>
		/// Moves a media file, keeping its identifier, from oldSiteIdentifier to siteIdentifier. It
		/// returns false if the source is missing, the target exists or the main move fails. Files
		/// in the old folder whose names begin with the identifier are then moved under the same
		/// names. A failure there is only logged, and the result stays true.
		/// </summary>
		public bool MoveMedia(string identifier, string extension, string siteIdentifier, string oldSiteIdentifier)
		{
			var destinationFile = GetLocalFile(identifier, extension, oldSiteIdentifier, AldeVel.Services.MediaStorageCategories.Media);
            // Taken before the move so the old folder can still be searched after the main file
            // has left it.
            var destinationFolder = new DirectoryInfo(destinationFile.Directory.FullName);

            if (!destinationFile.Exists)
			{
				log.Warn("Could not move file " + destinationFile.FullName + ". Fíle is missing.");
				return false;
			}

			var newDestinationFile = GetLocalFile(identifier, extension, siteIdentifier, AldeVel.Services.MediaStorageCategories.Media);
			if (newDestinationFile.Exists)
			{
				log.Warn("destination file " + destinationFile.FullName + " already exists.");
                return false;
			}

            if (!newDestinationFile.Directory.Exists)
            {
                newDestinationFile.Directory.Create();
            }

           
            
			try
			{
				log.Info("Moving file \"" + destinationFile.FullName + "\" to \"" + newDestinationFile.FullName + "\"");
				destinationFile.MoveTo(newDestinationFile.FullName);

                //Move thumbnails
                try
                {
                    destinationFolder.Refresh();
                    foreach (var thumbnail in destinationFolder.GetFiles(identifier + "*.*"))
                    {
                        // The name without its extension becomes the identifier: "abc_s.png" with
                        // Extension ".png" gives "abc_s", so the file keeps its name in the new
                        // site's folder.
                        var thumbDestination = GetLocalFile(thumbnail.Name.Substring(0, thumbnail.Name.IndexOf(thumbnail.Extension)), thumbnail.Extension, siteIdentifier, AldeVel.Services.MediaStorageCategories.Media).FullName;
                        log.Debug("Moving thumbnail file \"" + thumbnail.FullName + "\" to \"" + thumbDestination + "\"");
                        thumbnail.MoveTo(thumbDestination);
                    }
                }
                catch (Exception e)
                {
                    log.Warn("Failed to move the thumbnails of " + identifier + " to site " + siteIdentifier, e);
                }
            }
            catch (Exception err)
			{
				log.Error("Failed to move file " + destinationFile.FullName + ". this will make the media file unusable.", err);
				return false;
            }

            return true;
		}

        /// <summary>
        /// Copies the media file, the identifier's folder if any, and its thumbnails to a new
        /// identifier and site; returns false if the source is missing, the target exists or the copy fails.
        /// </summary>
        public bool CopyMedia(string oldIdentifier, string oldExtension, string oldSiteIdentifier, string identifier, string extension, string siteIdentifier)
        {
            var destinationFile = GetLocalFile(oldIdentifier, oldExtension, oldSiteIdentifier, AldeVel.Services.MediaStorageCategories.Media);
            var destinationFolder = new DirectoryInfo(destinationFile.Directory.FullName);

            if (!destinationFile.Exists)
            {
                log.Warn("Could not move file " + destinationFile.FullName + ". Fíle is missing.");
                return false;
            }

            var newDestinationFile = GetLocalFile(identifier, extension, siteIdentifier, AldeVel.Services.MediaStorageCategories.Media);

            if (newDestinationFile.Exists)
            {
                log.Warn("destination file " + destinationFile.FullName + " already exists.");
                return false;
            }

            if (!newDestinationFile.Directory.Exists)
            {
                newDestinationFile.Directory.Create();
            }

            try
            {
                log.Info("Copying file \"" + destinationFile.FullName + "\" to \"" + newDestinationFile.FullName + "\"");
                destinationFile.CopyTo(newDestinationFile.FullName);

                // A folder named after the old identifier beside the file, as AddFolder creates,
                // is copied recursively to a folder named after the new identifier, using the same
                // subfolder-then-file order.
                var originalMediaFolder = new DirectoryInfo(Path.Combine(destinationFile.Directory.FullName, oldIdentifier));
                if (originalMediaFolder.Exists)
                {
                    var destinationMediaFolder = new DirectoryInfo(Path.Combine(newDestinationFile.Directory.FullName, identifier));
                    foreach (var folder in Directory.GetDirectories(originalMediaFolder.FullName, "*", SearchOption.AllDirectories))
                    {
                        Directory.CreateDirectory(folder.Replace(originalMediaFolder.FullName, destinationMediaFolder.FullName));
                    }

                    if (!destinationMediaFolder.Exists) destinationMediaFolder.Create();

                    foreach (var files in Directory.GetFiles(originalMediaFolder.FullName, "*.*", SearchOption.AllDirectories))
                    {
                        File.Copy(files, files.Replace(originalMediaFolder.FullName, destinationMediaFolder.FullName), true);
                    }
                }

                //Copy thumbnails
                try
                {
                    // Thumbnails are looked up in the old site's Thumbnail folder. Each file
                    // beginning with oldIdentifier is copied with that text replaced in its name:
                    // "old1_s.png" becomes "new1_s" plus ".png" in the new site. Any exception in
                    // this block is swallowed, so the result stays true.
                    var oldMediaFolderInfo = GetLocalFile(oldIdentifier, extension, oldSiteIdentifier, AldeVel.Services.MediaStorageCategories.Thumbnail);
                    var originalFolder = oldMediaFolderInfo.Directory;
                    originalFolder.Refresh();

                    foreach (var thumbnail in originalFolder.GetFiles(oldIdentifier + "*.*"))
                    {
                        var thumbDestination = GetLocalFile(thumbnail.Name.Substring(0, thumbnail.Name.IndexOf(thumbnail.Extension)).Replace(oldIdentifier, identifier), thumbnail.Extension, siteIdentifier, AldeVel.Services.MediaStorageCategories.Thumbnail).FullName;
                        log.Debug("Copying thumbnail file \"" + thumbnail.FullName + "\" to \"" + thumbDestination + "\"");
                        thumbnail.CopyTo(thumbDestination);
                    }
                }
                catch { }
            }
            catch (Exception err)
            {
                log.Error("Failed to copy file " + destinationFile.FullName + ". this will make the media file unusable.", err);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The new path is the old full path with every occurrence of identifier replaced by
        /// newIdentifier; a file already there is deleted before the move.
        /// </summary>
        public bool RenameThumbnail(string identifier, string extension, AldeVel.Services.MediaStorageCategories category, string newIdentifier)
        {
            var destinationFile = GetLocalFile(identifier, extension, null, category);

            if (!destinationFile.Exists)
            {
                log.Warn("Cannot rename thumbnail \"" + identifier + "\" since local file does not exist");
                return false;
            }

            var newDestinationFile = new FileInfo(destinationFile.FullName.Replace(identifier, newIdentifier));
            if (newDestinationFile.Exists)
            {
                newDestinationFile.Delete();
            }

            destinationFile.MoveTo(newDestinationFile.FullName);
            return true;
        }
        /// <summary>
        /// Deletes the folder of the identifier and everything in it. A missing folder is a no-op,
        /// and a failed delete is only logged.
        /// </summary>
        public void DeleteFolder(string identifier, string siteIdentifier, AldeVel.Services.MediaStorageCategories category)
        {
            var root = ServerConfiguration.Instance.StorageSettings.GetFolder(FOLDERS.Www).FullName;
            
            var url = AzureBlobStorage.GetUrl(identifier, "", siteIdentifier, category).Replace("/", "\\").TrimStart('\\');

            var path = System.IO.Path.Combine(root, url);

            var folderInfo = new DirectoryInfo(path);

            try
            {
                if (folderInfo.Exists)
                {
                    folderInfo.Delete(true);
                }
            }
            catch (Exception ex)
            {
                log.Warn("Failed to delete folder \""+path+"\" with error: " + ex);
            }
        }
        /// <summary>
        /// Zips the contents of the identifier's folder, placed at the archive root, into a new
        /// file with a GUID name in the Temp folder. The caller owns the returned file. Errors from
        /// the zip library propagate.
        /// </summary>
        public FileInfo ZipFolder(string identifier, string siteIdentifier, AldeVel.Services.MediaStorageCategories category)
        {
            var root = ServerConfiguration.Instance.StorageSettings.GetFolder(FOLDERS.Www).FullName;

            var url = AzureBlobStorage.GetUrl(identifier, "", siteIdentifier, category).Replace("/", "\\").TrimStart('\\');

            var folder = new DirectoryInfo(Path.Combine(root, url));

            var destinationFile = new FileInfo(Path.Combine(ServerConfiguration.Instance.StorageSettings.GetFolder(FOLDERS.Temp).FullName, Guid.NewGuid().ToString() + ".zip"));

            {
                using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
                {
                    zip.AddDirectory(folder.FullName, "");
                    zip.Save(destinationFile.FullName);
                }
            }

            return destinationFile;
        }
        /// <summary>
        /// Lists every file under the identifier's folder, including subfolders. Each path has the
        /// folder's own path cut off and its backslashes turned into slashes, so "...\abc\js\a.js"
        /// gives a path ending in "js/a.js".
        /// </summary>
        public List<string> GetRelativeFilePaths(string identifier, string siteIdentifier, AldeVel.Services.MediaStorageCategories category)
        {
            var root = ServerConfiguration.Instance.StorageSettings.GetFolder(FOLDERS.Www).FullName;

            var url = AzureBlobStorage.GetUrl(identifier, "", siteIdentifier, category).Replace("/", "\\").TrimStart('\\');

            var path = System.IO.Path.Combine(root, url);

            var folder = new DirectoryInfo(path);

            return folder.EnumerateFiles("*.*", SearchOption.AllDirectories).Select(a => a.FullName.Replace(folder.FullName, "").Replace("\\","/")).ToList();
        }

    }
}
