/*
 * Stores site media as blobs in one Azure container and keeps a copy of each file in a
 * LocalFileStorage instance on disk. GetUrl turns an identifier, extension, site and storage
 * category into a blob path such as "/sites/s1/media/abc.mp4", and almost every read, write, move
 * and rename builds its blob name through it. The container and the extension-to-content-type
 * table are static and are set up by the Container property on first access. UploadFile reaches
 * Container before it reads that table, so the table is loaded by then. Writes update the local
 * copy and then the blob, and reads of media prefer the local copy and otherwise download the blob
 * into it.
 */
using log4net;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Valvavel.Server.Configuration;
using Valvavel.Utils.Streaming.Definitions;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SSContracts = AldeVel.Services;
using MediaStorageCategories = AldeVel.Services.MediaStorageCategories;

namespace Valvavel.Server.MediaStorage
{
    /// <summary>
    /// The blob container and the content-type table are shared by every instance; only the
    /// LocalFileStorage mirror belongs to each instance.
    /// </summary>
    public class AzureBlobStorage : AldeVel.Services.ICoreMediaStorage
    {
        /// <summary>
        /// Shared by all instances of the class.
        /// </summary>
        protected static log4net.ILog log = log4net.LogManager.GetLogger(typeof(AzureBlobStorage)); //< Logger instance
        /// <summary>
        /// Stays null until setup gets as far as GetContainerReference, so a failure before that
        /// point makes the next access to Container try the whole setup again.
        /// </summary>
        static CloudBlobContainer container = null;
        /// <summary>
        /// Indexed by file extension to get the content type for an upload; loaded from
        /// MimeTypes.config in the running storage folder during container setup.
        /// </summary>
        static WebServerSetup wSetup = null;

        /// <summary>
        /// Local disk mirror; adds, deletes, moves and renames done on blobs are repeated here.
        /// </summary>
        private LocalFileStorage LocalFileStorage = new LocalFileStorage();

        public AzureBlobStorage() : base()
        {
        }

        /// <summary>
        /// The first access loads the content-type table, parses the configured connection string,
        /// takes a reference to the configured container and creates that container when it is
        /// absent. Errors are logged and not rethrown, so the caller receives the field as it
        /// stands after the attempt.
        /// </summary>
        private static CloudBlobContainer Container
        {
            get
            {
                if (container == null)
                {
                    // setup container in azure storage
                    try
                    {
                        wSetup = Valvavel.Utils.Streaming.Definitions.WebServerSetup.Load(
                            new FileInfo(Path.Combine(ServerConfiguration.Instance.StorageSettings.Running, "MimeTypes.config")));

                        log.Info("set up connection to Azure blob storage");
                        log.Debug("Connect to azure blob account");
                        var blobClient = CloudStorageAccount.Parse(
                            ServerConfiguration.Instance.StorageSettings.AzureConnectionString).CreateCloudBlobClient();
                        log.Debug("Set up container " + ServerConfiguration.Instance.StorageSettings.AzureMediaContainer);
                        container = blobClient.GetContainerReference(
                            ServerConfiguration.Instance.StorageSettings.AzureMediaContainer);
                        // This call goes to the service, but it runs only while the field is null,
                        // so normally once per process.
                        container.CreateIfNotExists();
                    }
                    catch (Exception e)
                    {
                        log.Error("Failed to setup Azure blob container", e);
                    }
                }
                return container;
            }
        }

        /// <summary>
        /// The local copy is written first and then the blob. For example identifier "abc",
        /// extension ".mp4", site "s1" and category Media give the blob name
        /// "/sites/s1/media/abc.mp4".
        /// </summary>
        public void AddFile(string identifier, string extension, string siteIdentifier, SSContracts.MediaStorageCategories category, System.IO.FileInfo sourceFile)
        {
            // insert in local cache
            LocalFileStorage.AddFile(identifier, extension, siteIdentifier, category, sourceFile);

            string url = GetUrl(identifier, extension, siteIdentifier, category);
            UploadFile(extension, sourceFile, url);
        }

        /// <summary>
        /// Any existing blob at the URL is removed before the new content is uploaded with a
        /// content type chosen by extension.
        /// </summary>
        private static void UploadFile(string extension, System.IO.FileInfo sourceFile, string url)
        {
            var blockBlob = Container.GetBlockBlobReference(url);
            try
            {
                // FetchAttributes serves as an existence test: it throws when the blob is missing,
                // the empty catch absorbs that, and the upload goes ahead.
                blockBlob.FetchAttributes();
                log.Info("File " + sourceFile + " already exists in blob storage. Will replace with new.");
                blockBlob.Delete();
            }
            catch { }
            // set content type
            blockBlob.Properties.ContentType = wSetup[extension];
            // The using block closes the source file once the upload returns or throws.
            using (var stream = sourceFile.OpenRead())
            {
                blockBlob.UploadFromStream(stream);
            }
            log.Info("File " + sourceFile + " uploaded to azure blob storage");
        }

        /// <summary>
        /// The blob and the local copy are removed in separate try blocks, so a failure on the blob
        /// side does not stop the local delete; each failure is logged as a warning and never
        /// reaches the caller.
        /// </summary>
        public void DeleteFile(string identifier, string extension, string siteIdentifier, SSContracts.MediaStorageCategories category)
        {
            try
            {
                string url = GetUrl(identifier, extension, siteIdentifier, category);
                var blockBlob = Container.GetBlockBlobReference(url);
                log.Debug("Delete file " + url);
                blockBlob.DeleteAsync();
                log.Info("File " + identifier + extension + " removed from azure blob storage");
            }
            catch (Exception e)
            {
                log.Warn("Failed to delete file from blobstorage", e);
            }

            try
            {
                LocalFileStorage.DeleteFile(identifier, extension, siteIdentifier, category);
            }
            catch (Exception e)
            {
                log.Warn("Failed to delete playlist from localCache", e);
            }
        }

        /// <summary>
        /// Media already in the local cache is served from disk. Otherwise the blob is fetched; for
        /// Media it is downloaded to a temp file and moved into the cache, and a stream on the
        /// cached file is returned. Other categories, and media whose caching fails, are streamed
        /// straight from the blob.
        /// </summary>
        public Stream GetFile(string identifier, string extension, string siteIdentifier, SSContracts.MediaStorageCategories category)
        {
            // check if local cached file exist
            if (category == MediaStorageCategories.Media &&
                LocalFileStorage.Exist(identifier, extension, siteIdentifier, category) )
            {
                // Only the Media category is read from the local cache; every other category
                // always goes to the blob.
                return LocalFileStorage.GetFile(identifier, extension, siteIdentifier, category);
            }

            string blobFileUrl = GetUrl(identifier, extension, siteIdentifier, category);
            try
            {
                // Fetching the reference from the server throws when the blob does not exist; the
                // outer catch logs that and rethrows it unchanged.
                CloudBlob cloudBlob = Container.GetBlobReferenceFromServer(blobFileUrl);
                // cache on disk if file is media
                if (category == MediaStorageCategories.Media)
                {
                    try
                    {
                        if (log.IsInfoEnabled)
                            log.Info("Cache file " + identifier + extension + " on disk. Load from url " + blobFileUrl);
                        // A fresh GUID name keeps concurrent downloads of the same file from
                        // writing to the same temp path.
                        var tempFile = new FileInfo(Path.Combine(ServerConfiguration.Instance.StorageSettings.GetFolder(FOLDERS.Temp).FullName, Guid.NewGuid().ToString() + ".tmp"));
                        cloudBlob.DownloadToFile(tempFile.FullName, FileMode.Create);
                        // Refresh reloads the file state so the Length compared below is that of
                        // the downloaded file.
                        tempFile.Refresh();
                        if (log.IsDebugEnabled)
                            log.Debug("File " + identifier + extension + " is now downloaded to disk");
                        // The cache path for this identifier, site and category; it may or may not
                        // exist yet.
                        var file = LocalFileStorage.GetLocalFile(identifier, extension, siteIdentifier, category);
                        // When the cache file exists with the same length as the download, this
                        // branch is skipped and the method goes on to return the blob stream.
                        if (!file.Exists || file.Length != tempFile.Length)
                        {
                            // remove potential bad file
                            try
                            {
                                file.Delete();
                            }
                            catch { }
                            // rename downloaded file and return!
                            tempFile.MoveTo(file.FullName);
                            // Refresh updates the cached state of the FileInfo after the move has
                            // put a file at its path.
                            file.Refresh();
                            return file.OpenRead();
                        }
                    }
                    catch (Exception ex)
                    {
                        // A caching failure is not fatal: it is logged and the blob stream below
                        // is used instead.
                        log.Debug(ex);
                        log.Info("Failed to cache file on disk. Will use blob direct instead");
                    }
                }
                return cloudBlob.OpenRead();
            }
            catch (Exception )
            {
                log.Warn("Failed to get file \"" + identifier + extension + "\" from site \"" + siteIdentifier + "\" on url \"" + blobFileUrl + "\" from azure");
                throw;
            }
        }

        /// <summary>
        /// Answers from the local mirror only; no call goes to Azure.
        /// </summary>
        public FileInfo GetLocalFileInfo(string identifier, string extension, string siteIdentifier, MediaStorageCategories category)
        {
            return LocalFileStorage.GetLocalFileInfo(identifier, extension, siteIdentifier, category);
        }

        /// <summary>
        /// Builds the path without touching the container. A null site drops the site segment, so
        /// thumbnails addressed with a null site land under "/sites/thumbnails/..."; for example
        /// LayerThumbnail "t1" ".png" gives "/sites/thumbnails/layer/t1.png". WebSite yields the
        /// site root "/sites/s1/" and ignores identifier and extension, and any category not listed
        /// throws NotSupportedException.
        /// </summary>
        public static string GetUrl(string identifier, string extension, string siteIdentifier, SSContracts.MediaStorageCategories category)
        {
            string url = "/sites";
            if (siteIdentifier != null)
                url += "/" + siteIdentifier;

            string folder = category.ToString().ToLower();
            switch (category)
            {
                case MediaStorageCategories.LayerThumbnail:
                    folder = "thumbnails/layer";
                    break;

                case MediaStorageCategories.BookingThumbnail:
                    folder = "thumbnails/booking";
                    break;

                case MediaStorageCategories.ScreenLayoutThumbnail:
                    folder = "thumbnails/screenlayout";
                    break;

                case MediaStorageCategories.PlayerThumbnail:
                    folder = "thumbnails/player";
                    break;

                case MediaStorageCategories.ScreenThumbnail:
                    folder = "thumbnails/screen";
                    break;

                case MediaStorageCategories.MediaThumbnail:
                    folder = "thumbnails/media";
                    break;

                case MediaStorageCategories.ScreenLayoutThemeThumbnail:
                    folder = "thumbnails/screenlayouttheme";
                    break;

                case MediaStorageCategories.FeedThumbnail:
                    folder = "thumbnails/feed";
                    break;

                case MediaStorageCategories.Media:
                    folder = "media";
                    break;

                case MediaStorageCategories.PlayList:
                    folder = "playlist";
                    break;

                case MediaStorageCategories.SiteThemeThumbnail:
                    folder = "thumbnails/sitetheme";
                    break;

                case MediaStorageCategories.WebSite:
                    return url + "/"; //site's index.html


                default:
                    throw new NotSupportedException("Not yet supported");
            }

            // default setup are blob
            return url + "/" + folder + "/" + identifier + extension;
        }

        /// <summary>
        /// The extension argument is used only for logging and for the local move; each blob's own
        /// extension is taken from its name. Any exception stops the loop, is logged, and makes the
        /// method return false, so blobs handled before it stay moved.
        /// </summary>
        public bool MoveMedia(string identifier, string extension, string siteIdentifier, string oldSiteIdentifier)
        {
            try
            {
                log.Debug("Move media " + identifier + extension + " on azure");
                // Every blob whose name begins with the old site's media path (as GetUrl builds it)
                // plus the identifier is moved. Each one keeps its own file name and extension.
                CloudBlobDirectory directory = Container.GetDirectoryReference("sites/" + oldSiteIdentifier + "/media");

                string startWithIdentifier = "sites/" + oldSiteIdentifier + "/media/" + identifier;
                var foundFiles = directory.ListBlobs().Where(a => (a as ICloudBlob).Name.StartsWith(startWithIdentifier));
                log.Debug("Found " + foundFiles.Count() + " matching files on azure(" + startWithIdentifier + ")");
                foreach (var file in foundFiles)
                {
                    log.Debug("Start moving file " + file);
                    // The name is the last URI segment: ".../media/abc.mp4" gives "abc.mp4", then
                    // identity "abc" and extension ".mp4".
                    string filename = file.Uri.AbsoluteUri.Substring(file.Uri.AbsoluteUri.LastIndexOf('/') + 1);
                    string identity = System.IO.Path.GetFileNameWithoutExtension(filename);
                    string ext = new FileInfo(filename).Extension;

                    //media
                    var stream = GetFile(identity, ext, oldSiteIdentifier, MediaStorageCategories.Media);
                    // Same identifier and extension under the new site's media folder, such as
                    // "/sites/new/media/abc.mp4".
                    string url = GetUrl(identity, ext, siteIdentifier, MediaStorageCategories.Media);
                    var blockBlob = Container.GetBlockBlobReference(url);
                    try
                    {
                        // An existing blob at the target is removed first; errors during this
                        // check are ignored and the upload still runs.
                        if (blockBlob.Exists())
                        {
                            log.Debug("Blob " + blockBlob.Uri + " already exists, will remove it so it can be replaced");
                            blockBlob.Delete();
                        }
                    }
                    catch { }
                    // set content type
                    blockBlob.Properties.ContentType = wSetup[ext];
                    log.Debug("Start uploading file to " + url);
                    blockBlob.UploadFromStream(stream);
                    // The source stream is closed after the upload and before the old blob is
                    // deleted.
                    stream.Close();
                    log.Debug("Upload finished to " + url);
                    string oldUrl = GetUrl(identity, ext, oldSiteIdentifier, MediaStorageCategories.Media);
                    Container.GetBlockBlobReference(oldUrl).DeleteIfExistsAsync();
                    log.Debug("Old file deleted from  " + oldUrl);
                }

                // The local mirror is moved only after every found blob has been handled.
                LocalFileStorage.MoveMedia(identifier, extension, siteIdentifier, oldSiteIdentifier);

                if (log.IsInfoEnabled)
                    log.Info("File " + identifier + extension + " has been moved from site " + oldSiteIdentifier + " to site " + siteIdentifier);
            }
            catch (Exception e)
            {
                log.Error("Failed to move file " + identifier + extension + " from site " + oldSiteIdentifier + " to site " + siteIdentifier, e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copying is not supported here; every call throws.
        /// </summary>
        public bool CopyMedia(string oldIdentifier, string oldExtension, string oldSiteIdentifier, string identifier, string extension, string siteIdentifier)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reads the old media through GetFile (which may fill the local cache), writes it under
        /// the new name in the same site, deletes the old blob and then renames the local copy. Any
        /// exception is logged and gives false.
        /// </summary>
        public bool RenameMedia(string identifier, string extension, string siteIdentifier, string newIdentifier, string newExtension)
        {
            try
            {
                Stream stream = GetFile(identifier, extension, siteIdentifier, MediaStorageCategories.Media);
                string url = GetUrl(newIdentifier, newExtension, siteIdentifier, MediaStorageCategories.Media);
                var blockBlob = Container.GetBlockBlobReference(url);
                try
                {
                    if (blockBlob.Exists())
                    {
                        log.Debug("Blob " + blockBlob.Uri + " already exists, will remove it so it can be replaced");
                        blockBlob.Delete();
                    }
                }
                catch { }
                // set content type
                blockBlob.Properties.ContentType = wSetup[extension];
                blockBlob.UploadFromStream(stream);
                stream.Close();

                string oldUrl = GetUrl(identifier, extension, siteIdentifier, MediaStorageCategories.Media);
                Container.GetBlockBlobReference(oldUrl).DeleteIfExistsAsync();

                LocalFileStorage.RenameMedia(identifier, extension, siteIdentifier, newIdentifier, newExtension);

                log.Info("File " + identifier + extension + " renamed to " + newIdentifier + newExtension);
            }
            catch (Exception e)
            {
                log.Error("Failed to rename media", e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Joins the container's URI with the relative path from GetUrl to give an address for the
        /// blob.
        /// </summary>
        public string GetMediaUrl(string identifier, string extension, string siteIdentifier, SSContracts.MediaStorageCategories category)
        {
            return Container.Uri + @"/" + GetUrl(identifier, extension, siteIdentifier, category);
        }

        /// <summary>
        /// Fetches the blob from the server, so a missing blob throws; LastModified is returned as
        /// a UTC DateTime.
        /// </summary>
        public DateTime GetLastWriteTime(string identifier, string extension, string siteIdentifier, SSContracts.MediaStorageCategories category)
        {
            var cloudBlob = Container.GetBlobReferenceFromServer(GetUrl(identifier, extension, siteIdentifier, category));
            return cloudBlob.Properties.LastModified.Value.UtcDateTime;
        }

        /// <summary>
        /// Any exception, including a failed container setup or a connection error, is reported as
        /// false rather than thrown.
        /// </summary>
        public bool Exist(string identifier, string extension, string siteIdentifier, MediaStorageCategories category)
        {
            try
            {
                return Container.GetBlockBlobReference(GetUrl(identifier, extension, siteIdentifier, category)).Exists();
            }
            catch (Exception)
            {
                return false;
            }
        }

        public string GetFolderUrl(MediaStorageCategories category)
        {
            // The path is the lowercase category name plus "/" at the container root, without the
            // "/sites" prefix that GetUrl adds; it is a folder, so the server is not asked for it.
            return Container.GetDirectoryReference(category.ToString().ToLower() + "/").Uri.AbsoluteUri;
        }

        /// <summary>
        /// The blob name is "folder/name" and does not go through GetUrl, so folder "fonts" and
        /// file "a.ttf" give "fonts/a.ttf".
        /// </summary>
        public void AddFile(FileInfo sourceFile, string folder)
        {
            LocalFileStorage.AddFile(sourceFile, folder);
            UploadFile(sourceFile.Extension, sourceFile, folder + "/" + sourceFile.Name);
        }

        /// <summary>
        /// Returns the root folder url
        /// </summary>
        /// <param name="relativePath">Defines if path returned is relative to storage or absolute url</param>
        public string GetRootFolderUrl(bool relativePath)
        {
            // The relative form is a fixed "../" and does not depend on the container.
            if (relativePath)
                return "../";
            else
                return Container.Uri.AbsoluteUri + "/";
        }

        /// <summary>
        /// Uploads every file under sourceFolder, subfolders included, mirroring each relative path
        /// onto the base path. With category Media, identifier "pkg" and site "s1", the base is
        /// "/sites/s1/media/pkg" and "C:\src\css\a.css" from folder "C:\src" becomes
        /// "/sites/s1/media/pkg/css/a.css".
        /// </summary>
        public void AddFolder(string identifier, string extension, string siteIdentifier, SSContracts.MediaStorageCategories category, DirectoryInfo sourceFolder)
        {
            string baseUrl = GetUrl(identifier, "", siteIdentifier, category);
            var allFiles = sourceFolder.GetFiles("*.*", SearchOption.AllDirectories);
            int numFiles = allFiles.Count();

            DateTime nowMonitor = DateTime.UtcNow;

            log.Debug("Adding folder \"" + identifier + "\" with " + numFiles + " files");
            FileInfo indexFile = null;
            int index = 0;
            // Files are uploaded in parallel; an index.html is not uploaded in the loop but handed
            // back through indexFile.
            Parallel.ForEach(allFiles, (file => UploadFile(sourceFolder, baseUrl, numFiles, ref indexFile, ref index, file)));
            // The held-back index.html is uploaded only after the parallel loop has finished, so
            // every other file is already in storage by then.
            if (indexFile != null)
            {
                string url = baseUrl + indexFile.FullName.Replace(sourceFolder.FullName, "").Replace("\\", "/");
                UploadFile(indexFile.Extension, indexFile, url);
            }
            log.Info("Folder \"" + identifier + "\" published to azure, took " + DateTime.UtcNow.Subtract(nowMonitor).TotalSeconds + "s");
        }

        /// <summary>
        /// Matches index.html by name regardless of case and records it instead of uploading it.
        /// Other files get the base path plus their path relative to sourceFolder, with backslashes
        /// turned into forward slashes.
        /// </summary>
        private static void UploadFile(DirectoryInfo sourceFolder, string baseUrl, int numFiles, ref FileInfo indexFile, ref int index, FileInfo file)
        {
            log.Debug("Uploading file " + index++ + " of " + numFiles);
            if (file.Name.ToLower() == "index.html")
            {
                indexFile = file;
                return;
            }

            string url = baseUrl + file.FullName.Replace(sourceFolder.FullName, "").Replace("\\", "/");
            UploadFile(file.Extension, file, url);
        }

        /// <summary>
        /// Returns true when the copy, the delete and the local rename all complete; any exception
        /// is logged and gives false.
        /// </summary>
        public bool RenameThumbnail(string identifier, string extension, MediaStorageCategories category, string newIdentifier)
        {
            try
            {
                var oldBlock = Container.GetBlockBlobReference(GetUrl(identifier, extension, null, category));
                // The thumbnail is copied on the server side, from the old blob URI to the new
                // name. Thumbnails are addressed with a null site, so both paths sit under
                // "/sites/thumbnails/...". The old blob is deleted once the copy has finished.
                var newBlock = Container.GetBlockBlobReference(GetUrl(newIdentifier, extension, null, category));
                newBlock.StartCopyFromBlob(oldBlock.Uri);
                // CopyState is refreshed only by FetchAttributes, so the loop polls every 500 ms
                // until the copy is no longer pending.
                while (newBlock.CopyState.Status == CopyStatus.Pending)
                {
                    System.Threading.Thread.Sleep(500);
                    newBlock.FetchAttributes();
                }
                oldBlock.Delete();

                // The local thumbnail is renamed only after the old blob has been deleted.
                LocalFileStorage.RenameThumbnail(identifier, extension, category, newIdentifier);

                log.Info("File " + identifier + extension + " renamed to " + newIdentifier + extension);
            }
            catch (Exception e)
            {
                log.Error("Failed to rename media (" + category  + ") " + identifier + extension + " to " + newIdentifier + extension, e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deleting folders is not supported here; every call throws.
        /// </summary>
        public void DeleteFolder(string identifier, string siteIdentifier, MediaStorageCategories category)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Zipping folders is not supported here; every call throws.
        /// </summary>
        public FileInfo ZipFolder(string identifier, string siteIdentifier, MediaStorageCategories category)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Listing relative file paths is not supported here; every call throws.
        /// </summary>
        public System.Collections.Generic.List<string> GetRelativeFilePaths(string identifier, string siteIdentifier, MediaStorageCategories category)
        {
            throw new NotSupportedException();
        }
    }
}
