/*
 * Packages a set of resources into one zip archive and returns it as an open read stream. Export
 * creates a temporary working folder, and ExportResource writes each resource's JSON there. For
 * each media, screen, layer or template datasource it also calls a type-specific helper. Those
 * helpers add downloaded or copied files, often bundled into per-resource .scmf archives, to
 * shared path lists. Export then copies every listed path into a fixed zip folder layout and
 * deletes the working folder. Media bytes come either from ICoreMediaStorage or over HTTP from a
 * media server base URL.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Design.PluralizationServices;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using SixLabors.ImageSharp.Formats.Png;
using AldeVel.Models;
using AldeVel.Models.Base;
using AldeVel.Services;
using Valvavel.Utils.Conversion;

namespace Valvavel.Utils.Json
{
    /// <summary>
    /// Stateless except for the logger and pluralizer fields; every call receives its own path
    /// lists and temporary folder, so separate exports share no intermediate files.
    /// </summary>
    public class ExportHelper
    {

        /// <summary>
        /// Shared logger for progress, skipped duplicates and non-fatal download or cleanup
        /// failures; none of those failures stop an export.
        /// </summary>
        protected static log4net.ILog log = log4net.LogManager.GetLogger(typeof(ExportHelper));

        /// <summary>
        /// Uses English plural rules to turn a resource type name into the zip folder holding that
        /// type's JSON.
        /// </summary>
        private static PluralizationService pluralizationService = PluralizationService.CreateService( new CultureInfo( "en-US" ) );

        /// <summary>
        /// Returns a read stream on a zip file left in tempRoot; only the inner working folder is
        /// deleted here, so the caller owns the stream and the zip file. serverMediaUrl selects the
        /// media source: null reads from coreMediaStorage, the text EXCLUDE_MEDIA skips media
        /// files, and any other value is treated as a download base URL. sync skips media file
        /// export entirely and keeps only JSON.
        /// </summary>
        public static Stream Export(ICoreMediaStorage coreMediaStorage, DirectoryInfo tempRoot, List<Resource> models, bool sync = false, string serverMediaUrl = null, dynamic config = null, bool useScmfFormat = false )
        {
            // Each list collects absolute paths under tempFolder, filled by the export helpers and
            // read only when the zip is built; the list decides the zip folder.
            var mediaFiles = new List<string>();
            var smartMediaFiles = new List<string>();
            var screenFiles = new List<string>();
            var layerFiles = new List<string>();
            var templateDatasourceFiles = new List<string>();
            // Item1 is the JSON file path on disk and Item2 the zip folder that file goes into.
            var jsonFiles = new List<Tuple<string, string>>();
            // A fresh GUID-named subfolder isolates this export's intermediate files, so the whole
            // folder can be removed in one call at the end.
            var tempFolder = new DirectoryInfo(Path.Combine(tempRoot.FullName, Guid.NewGuid().ToString()));
            tempFolder.Create();
            // The GUID in the name keeps concurrent exports in the same tempRoot from colliding;
            // the delete below only matters if that name already exists.
            var zipFile = new FileInfo(Path.Combine(tempRoot.FullName, "export_" + Guid.NewGuid() + ".zip"));
            if (zipFile.Exists)
            {
                zipFile.Delete();
            }

            // this is a fix to duplication in the export issue (more data then intended being exported e.g. media), unsure of the origin as of yet
            var distinctModels = models.Where(a => a != null).DistinctBy(a => $"{a.Id}{a.Identifier}").ToList();
            // totalResources and progress exist only for the log line; progress starts at 1 so the
            // first message reads 1/N.
            var totalResources = distinctModels.Count;
            var progress = 1;

            // Duplicates are removed by the concatenation of Id and Identifier, so two entries
            // sharing both are exported once and the first one wins.
            foreach (Resource resource in distinctModels)
            {
                if (resource != null)
                {
                    String resourceName = resource.GetType().Name;
                    log.Info("Exporting resource " + progress + "/" + totalResources);
                    // ExportResource appends to the path lists passed in; the zip step later
                    // depends on those lists holding every file to include.
                    ExportResource(coreMediaStorage, resource, resourceName, jsonFiles, tempFolder, mediaFiles, smartMediaFiles, screenFiles, layerFiles, templateDatasourceFiles, sync, serverMediaUrl, useScmfFormat);
                    progress++;
                }
            }

            // Stays null when no config is given, which tells the zip step to add no config.json.
            FileInfo configFilePath = null;
            if (config != null)
            {
                // config is dynamic, so any serializable object works; it becomes config.json at
                // the zip root.
                string json = JsonConvert.SerializeObject(config, Formatting.Indented);
                configFilePath = new FileInfo(Path.Combine(tempFolder.FullName, "config.json"));
                File.WriteAllText(configFilePath.FullName, json);
            }

            // Create mode makes a new archive; files are added in list order, and an entry name is
            // a folder plus the file's own name, such as Media/ID.scmf or Screens/ID.scmf.
            using (ZipArchive zip = ZipFile.Open(zipFile.FullName, ZipArchiveMode.Create))
            {
                if (configFilePath != null)
                {
                    zip.CreateEntryFromFile(configFilePath.FullName, Path.GetFileName(configFilePath.FullName));
                }

                foreach (var jsonData in jsonFiles)
                {
                    // JSON files on disk carry GUID names, so their zip entries look like
                    // Screens/GUID.json instead of being named after the resource.
                    zip.CreateEntryFromFile(jsonData.Item1, Path.Combine(jsonData.Item2, Path.GetFileName(jsonData.Item1)));
                }

                foreach (string file in mediaFiles)
                {
                    zip.CreateEntryFromFile(file, Path.Combine("Media", Path.GetFileName(file)));
                }

                foreach (string file in smartMediaFiles)
                {
                    zip.CreateEntryFromFile(file, Path.Combine("SmartMedia", Path.GetFileName(file)));
                }

                foreach (string file in screenFiles)
                {
                    zip.CreateEntryFromFile(file, Path.Combine("Screens", Path.GetFileName(file)));
                }

                foreach (string file in layerFiles)
                {
                    zip.CreateEntryFromFile(file, Path.Combine("Layers", Path.GetFileName(file)));
                }

                foreach (string file in templateDatasourceFiles)
                {
                    zip.CreateEntryFromFile(file, Path.Combine("TemplateDatasources", Path.GetFileName(file)));
                }
            }

            // Reloads the cached file metadata so the FileInfo matches the archive just closed by
            // the using block.
            zipFile.Refresh();

            // Cleanup failure is only logged, because the zip already sits outside tempFolder and
            // can still be returned.
            try
            {
                tempFolder.Delete(true);
            }
            catch (Exception e)
            {
                log.Warn("Failed to cleanup in export with error: " + e);
            }

            return zipFile.OpenRead();
        }

        /// <summary>
        /// Wraps the single model in a one-item list and delegates to the list overload.
        /// </summary>
        public static Stream Export(ICoreMediaStorage coreMediaStorage, DirectoryInfo tempRoot, Resource model, string resourceName, bool sync = false, string serverMediaUrl = null, dynamic config = null, bool useScmfFormat = false )
        {
            return Export(coreMediaStorage, tempRoot, new List<Resource>() { model }, sync, serverMediaUrl, config, useScmfFormat);
        }

        /// <summary>
        /// With sync true no media file is produced, only the JSON when writeJson is set. In .scmf
        /// mode each media becomes ID.scmf, holding ID.json, media/ID.ext plus its children's
        /// files, and thumbnails/media/. Otherwise the raw file is copied as ID.ext straight into
        /// tempFolder with no thumbnails, and only when Size is above zero. Smart flash and smart
        /// animation types go to smartMediaFiles; all others go to mediaFiles.
        /// </summary>
        private static void ExportMediaResource( ICoreMediaStorage coreMediaStorage, List<string> mediaFiles, List<string> smartMediaFiles, List<Tuple<string, string>> jsonFiles, DirectoryInfo tempFolder, Media media, bool sync, string serverMediaUrl, bool useScmfFormat, bool writeJson = true)
        {
            if (media != null)
            {
                if (!sync)
                {
                    if ( useScmfFormat )
                    {
                        // EXCLUDE_MEDIA makes this branch add nothing to the file lists while the
                        // JSON step below still runs.
                        if ( serverMediaUrl != "EXCLUDE_MEDIA" )
                        {
                            var destinationFile = new FileInfo(Path.Combine(tempFolder.FullName, media.Identifier + ".scmf"));

                            // A GUID-named working folder per media keeps the contents of
                            // different .scmf bundles apart before each is zipped.
                            var zipWorkingFolder = new DirectoryInfo(Path.Combine(tempFolder.FullName, Guid.NewGuid().ToString()));
                            zipWorkingFolder.Create();

                            var mediaFolder = new DirectoryInfo(Path.Combine(zipWorkingFolder.FullName, "media"));
                            mediaFolder.Create();

                            // DownloadFile derives this same thumbnails/media path from the media
                            // file path, so this folder must exist before it writes thumbnails.
                            var thumbnailFolder = new DirectoryInfo(Path.Combine(zipWorkingFolder.FullName, "thumbnails", "media"));
                            thumbnailFolder.Create();

                            var json = Path.Combine(zipWorkingFolder.FullName, $"{media.Identifier}.json");
                            File.WriteAllText(json, JsonConvert.SerializeObject(media));

                            // The duplicate check compares against the .scmf path added at the end
                            // of this branch, so a media already bundled in this export is not
                            // downloaded again.
                            bool mediaFileAlreadyDownloaded = mediaFiles.Any(a => a == destinationFile.FullName);
                            if (mediaFileAlreadyDownloaded)
                            {
                                log.Info("Ignore download of media " + media.Name + " since its file is already in the media file list");
                                return;
                            }

                            string destinationMediaFile = Path.Combine(mediaFolder.FullName, media.Identifier + media.Extension);
                            String identifierForDownload = media.Identifier;
                            String ownerSiteIdentifierForDownload = media.OwnerSiteIdentifier;
                            // For a shortcut, the file is fetched using the identifier and owner
                            // site read from MediaUrl. The URL is split on slashes and reversed.
                            // For a/S/m/ID.ext the reversed parts are ID.ext, m, S, a, giving
                            // identifier ID (text before the first dot) and owner site S.
                            if (media.IsShortcut && media.MediaUrl != null)
                            {
                                List<String> mediaUrl = media.MediaUrl.Split( '/' ).Reverse().ToList();
                                identifierForDownload = mediaUrl[0].Split( '.' )[0];
                                ownerSiteIdentifierForDownload = mediaUrl[2];
                            }
                            // The destination keeps the media's own identifier even for a
                            // shortcut, so the bundle is named after the media, not its target.
                            DownloadFile(coreMediaStorage, serverMediaUrl, destinationMediaFile, media.Name, identifierForDownload, media.Extension, ownerSiteIdentifierForDownload, media.Size);

                            // Children are fetched with the parent's own owner site, not the
                            // shortcut-derived one, and each lands next to the main file in
                            // media/.
                            foreach (var child in media.Children)
                            {
                                string destinationChildFile = Path.Combine(mediaFolder.FullName, child.Identifier + child.Extension);
                                DownloadFile(coreMediaStorage, serverMediaUrl, destinationChildFile, child.Name, child.Identifier, child.Extension, media.OwnerSiteIdentifier, child.Size);
                            }

                            // The last argument false zips the folder's contents at the root of
                            // the .scmf, not inside a wrapping folder.
                            ZipFile.CreateFromDirectory(zipWorkingFolder.FullName, destinationFile.FullName, CompressionLevel.Fastest, false);
                            if (media.MediaType == MediaTypes.smartflash || media.MediaType == MediaTypes.smartanimation)
                            {
                                smartMediaFiles.Add(destinationFile.FullName);
                            }
                            else
                            {
                                mediaFiles.Add(destinationFile.FullName);
                            }
                        }
                    }
                    else
                    {
                        //  Download the actual asset only if there is an asset
                        if ( media.Size > 0 && serverMediaUrl != "EXCLUDE_MEDIA" )
                        {
                            // Here the duplicate key is the raw file path ID.ext in tempFolder,
                            // matching what is added to the list below.
                            string mediaFile = Path.Combine( tempFolder.FullName, media.Identifier + media.Extension );
                            bool mediaFileAlreadyDownloaded = mediaFiles.Any(a => a == mediaFile);
                            if (mediaFileAlreadyDownloaded)
                            {
                                log.Info("Ignore download of media " + media.Name + " since its file is already in the media file list");
                                return;
                            }

                            String identifierForDownload = media.Identifier;
                            String ownerSiteIdentifierForDownload = media.OwnerSiteIdentifier;
                            // Same shortcut parsing as the .scmf branch: last URL segment before
                            // the dot is the identifier, third segment from the end is the owner
                            // site.
                            if ( media.IsShortcut && media.MediaUrl != null )
                            {
                                List<String> mediaUrl = media.MediaUrl.Split( '/' ).Reverse().ToList();
                                identifierForDownload = mediaUrl[0].Split( '.' )[0];
                                ownerSiteIdentifierForDownload = mediaUrl[2];
                            }
                            // includeThumbnail is false here because this flat layout has no
                            // thumbnails/media folder to write into.
                            DownloadFile( coreMediaStorage, serverMediaUrl, mediaFile, media.Name, identifierForDownload, media.Extension, ownerSiteIdentifierForDownload, media.Size, false );
                            if ( media.MediaType == MediaTypes.smartflash || media.MediaType == MediaTypes.smartanimation )
                            {
                                smartMediaFiles.Add( mediaFile );
                            }
                            else
                            {
                                mediaFiles.Add( mediaFile );
                            }
                        }
                    }
                }

                // ExportResource passes false because it writes the resource JSON itself, which
                // keeps the JSON from being added twice.
                if (writeJson)
                {
                    var resourceJson = JsonConvert.SerializeObject(media, Formatting.Indented);
                    var zipFolder = pluralizationService.Pluralize("media");
                    // A GUID file name avoids collisions between media sharing a name; the zip
                    // entry keeps that GUID name under the pluralized folder.
                    FileInfo mediaFilePath = new FileInfo( Path.Combine( tempFolder.FullName, Guid.NewGuid().ToString() + ".json" ) );
                    if ( mediaFilePath.Exists )
                    {
                        mediaFilePath.Delete();
                    }
                    File.WriteAllText(mediaFilePath.FullName, resourceJson);
                    jsonFiles.Add(new Tuple<string, string>(mediaFilePath.FullName, zipFolder));
                }
            }
        }

        /// <summary>
        /// Screens are always bundled, even without a stored thumbnail; the callback adds the
        /// screen's JSON to the bundle root beside the thumbnails.
        /// </summary>
        private static void ExportScreen(ICoreMediaStorage coreMediaStorage, List<string> screenFiles, DirectoryInfo tempFolder, Screen screen)
        {
            if (screen == null)
            {
                return;
            }

            ExportResourceThumbnail(
                coreMediaStorage,
                screenFiles,
                tempFolder,
                screen.Identifier,
                screen.OwnerSiteIdentifier,
                MediaStorageCategories.Playlist,
                "screen",
                screen.Name,
                true,
                (scmfWorkingFolder) =>
                {
                    var json = Path.Combine(scmfWorkingFolder.FullName, $"{screen.Identifier}.json");
                    File.WriteAllText(json, JsonConvert.SerializeObject(screen));
                });
        }

        /// <summary>
        /// Only global layers are exported, and, since alwaysExport stays false, only when a .png
        /// thumbnail exists in the Layer category.
        /// </summary>
        private static void ExportLayer( ICoreMediaStorage coreMediaStorage, List<string> layerFiles, DirectoryInfo tempFolder, Layer layer )
        {
            if ( layer == null || !layer.IsGlobal )
            {
                return;
            }

            ExportResourceThumbnail(
                coreMediaStorage,
                layerFiles,
                tempFolder,
                layer.Identifier,
                layer.OwnerSiteIdentifier,
                MediaStorageCategories.Layer,
                "channel",
                layer.Name );
        }

        /// <summary>
        /// Template datasources are bundled only when a .png thumbnail exists in their storage
        /// category.
        /// </summary>
        private static void ExportTemplateDatasource(ICoreMediaStorage coreMediaStorage, List<string> templateDatasourceFiles, DirectoryInfo tempFolder, TemplateDatasource templateDatasource)
        {
            if (templateDatasource == null)
            {
                return;
            }

            ExportResourceThumbnail(
                coreMediaStorage,
                templateDatasourceFiles,
                tempFolder,
                templateDatasource.Identifier,
                templateDatasource.OwnerSiteIdentifier,
                MediaStorageCategories.TemplateDatasource,
                "template datasource",
                templateDatasource.Name);
        }

        /// <summary>
        /// Builds ID.scmf in tempFolder from a working folder holding thumbnails/media plus
        /// whatever the callback writes, then records its path in resourceFiles. Without storage
        /// nothing is exported even when alwaysExport is set. resourceLabel and resourceName appear
        /// only in the log line.
        /// </summary>
        private static void ExportResourceThumbnail(
            ICoreMediaStorage coreMediaStorage,
            List<string> resourceFiles,
            DirectoryInfo tempFolder,
            string identifier,
            string ownerSiteIdentifier,
            MediaStorageCategories mediaStorageCategory,
            string resourceLabel,
            string resourceName,
            bool alwaysExport = false,
            Action<DirectoryInfo> writeAdditionalContent = null)
        {
            //  No point exporting thumbnail if there's no storage to read it from
            if (coreMediaStorage == null || (!alwaysExport && !coreMediaStorage.Exist(identifier, ".png", ownerSiteIdentifier, mediaStorageCategory)))
            {
                return;
            }

            var destinationFile = new FileInfo(Path.Combine(tempFolder.FullName, $"{identifier}.scmf"));
            // A path already in the list means this identifier was bundled earlier in the same
            // export, so the existing .scmf is kept.
            if (resourceFiles.Contains(destinationFile.FullName))
            {
                log.Info($"Ignore export of {resourceLabel} {resourceName} thumbnail since its file is already in the file list");
                return;
            }

            var jobWorkingFolder = new DirectoryInfo(Path.Combine(tempFolder.FullName, Guid.NewGuid().ToString()));
            jobWorkingFolder.Create();

            var thumbnailFolder = new DirectoryInfo( Path.Combine( jobWorkingFolder.FullName, "thumbnails", "media" ) );
            thumbnailFolder.Create();

            // Runs before the thumbnails are copied and the folder is zipped, so anything the
            // callback writes ends up inside the .scmf.
            writeAdditionalContent?.Invoke(jobWorkingFolder);

            // Four copies are attempted, .png and .webp each with and without the _300 suffix; a
            // missing one is only logged, so a bundle may contain fewer than four images.
            CopyThumbnail(coreMediaStorage, identifier, ownerSiteIdentifier, ".png", mediaStorageCategory, thumbnailFolder);
            CopyThumbnail(coreMediaStorage, identifier, ownerSiteIdentifier, ".png", mediaStorageCategory, thumbnailFolder, "_300");
            CopyThumbnail(coreMediaStorage, identifier, ownerSiteIdentifier, ".webp", mediaStorageCategory, thumbnailFolder);
            CopyThumbnail(coreMediaStorage, identifier, ownerSiteIdentifier, ".webp", mediaStorageCategory, thumbnailFolder, "_300");

            ZipFile.CreateFromDirectory(jobWorkingFolder.FullName, destinationFile.FullName, CompressionLevel.Fastest, false);
            resourceFiles.Add(destinationFile.FullName);
        }

        /// <summary>
        /// size is added only to the written file name, between identifier and extension
        /// (ID_300.png); the storage lookup uses identifier and extension alone. The source stream
        /// is closed after copying, and a missing file produces a warning and no output file.
        /// </summary>
        public static void CopyThumbnail(ICoreMediaStorage coreMediaStorage, string identifier, string ownerSiteIdentifier, string extension, MediaStorageCategories category, DirectoryInfo destinationFolder, string size = "")
        {
            Stream file = coreMediaStorage.GetFile(identifier, extension, ownerSiteIdentifier, category);

            if (file != null)
            {
                using (var fileStream = File.Create(Path.Combine(destinationFolder.FullName, $"{identifier}{size}{extension}")))
                {
                    file.CopyTo(fileStream);
                }

                file.Close();
            }
            else
            {
                log.Warn("Could not find thumbnail for resource with ID " + identifier);
            }
        }

        /// <summary>
        /// Picks one of two sources. When serverMediaUrl is null the main file and up to four
        /// thumbnails come from coreMediaStorage; otherwise they come over HTTP. Thumbnail paths
        /// are built from the text of filePath before its first media\ segment, so filePath must
        /// sit inside a media folder with a thumbnails/media sibling. Returns false only when URL
        /// mode cannot obtain any thumbnail; every other case returns true, including a failed main
        /// download.
        /// </summary>
        private static bool DownloadFile(ICoreMediaStorage coreMediaStorage, string serverMediaUrl, string filePath, string mediaName, string mediaIdentifier, string mediaExtension, string mediaOwnerSiteIdentifier, long mediaSize, bool includeThumbnail = true)
        {
            if (serverMediaUrl == null)
            {
                // A size of zero means there is no stored asset, so only thumbnails are looked up.
                if (mediaSize > 0)
                {
                    Stream file = coreMediaStorage.GetFile(mediaIdentifier, mediaExtension, mediaOwnerSiteIdentifier, MediaStorageCategories.Media);
                    if (file != null)
                    {
                        StreamFileToPath(filePath, mediaName, mediaIdentifier, mediaOwnerSiteIdentifier, file);
                    }
                }
                if (includeThumbnail)
                {
                    Stream thumbnailFileSmall = coreMediaStorage.GetFile(mediaIdentifier, ".png", mediaOwnerSiteIdentifier, MediaStorageCategories.Thumbnail);
                    string thumbnailDestinationSmall = Path.Combine(filePath.Split(new String[] { "media\\" }, StringSplitOptions.None)[0], "thumbnails", "media", mediaIdentifier + ".png");
                    if (thumbnailFileSmall != null)
                    {
                        StreamFileToPath(thumbnailDestinationSmall, mediaName, mediaIdentifier, mediaOwnerSiteIdentifier, thumbnailFileSmall);
                    }
                    // Large thumbnails are stored under the identifier with _300 appended, in the
                    // Thumbnail category, and written as ID_300.png.
                    Stream thumbnailFileLarge = coreMediaStorage.GetFile(mediaIdentifier + "_300", ".png", mediaOwnerSiteIdentifier, MediaStorageCategories.Thumbnail);
                    string thumbnailDestinationLarge = Path.Combine( filePath.Split( new String[] { "media\\" }, StringSplitOptions.None )[0], "thumbnails", "media", mediaIdentifier + "_300.png" );
                    if ( thumbnailFileLarge != null )
                    {
                        StreamFileToPath( thumbnailDestinationLarge, mediaName, mediaIdentifier, mediaOwnerSiteIdentifier, thumbnailFileLarge );
                    }

                    Stream thumbnailFileSmallAvif = coreMediaStorage.GetFile(mediaIdentifier, ".webp", mediaOwnerSiteIdentifier, MediaStorageCategories.Thumbnail);
                    string thumbnailDestinationSmallAvif = Path.Combine(filePath.Split(new String[] { "media\\" }, StringSplitOptions.None)[0], "thumbnails", "media", mediaIdentifier + ".webp");
                    if (thumbnailFileSmallAvif != null)
                    {
                        StreamFileToPath(thumbnailDestinationSmallAvif, mediaName, mediaIdentifier, mediaOwnerSiteIdentifier, thumbnailFileSmallAvif);
                    }
                    Stream thumbnailFileLargeAvif = coreMediaStorage.GetFile(mediaIdentifier + "_300", ".webp", mediaOwnerSiteIdentifier, MediaStorageCategories.Thumbnail);
                    string thumbnailDestinationLargeAvif = Path.Combine(filePath.Split(new String[] { "media\\" }, StringSplitOptions.None)[0], "thumbnails", "media", mediaIdentifier + "_300.webp");
                    if (thumbnailFileLargeAvif != null)
                    {
                        StreamFileToPath(thumbnailDestinationLargeAvif, mediaName, mediaIdentifier, mediaOwnerSiteIdentifier, thumbnailFileLargeAvif);
                    }
                }
            }
            else
            {
                // Normalizing the trailing slash lets both base forms build the same URLs: base
                // and base/ both yield base/S/ID.ext for owner site S.
                if ( !serverMediaUrl.EndsWith( "/" ) )
                {
                    serverMediaUrl = serverMediaUrl + "/";
                }
                if ( mediaSize > 0 )
                {
                    string url = serverMediaUrl + mediaOwnerSiteIdentifier + "/" + mediaIdentifier + mediaExtension;
                    log.Info( "About to start download of media " + mediaName + " from url " + url );
                    DownloadFileFromUrl( filePath, mediaName, url );
                }

                if ( includeThumbnail )
                {
                    String thumbnailUrl = serverMediaUrl + mediaOwnerSiteIdentifier + "/" + mediaIdentifier + "_thumbnail_350x197.png";
                    log.Info( "About to start download of media thumbnail " + mediaName + " from url " + thumbnailUrl );
                    // Either thumbnail URL is saved to a temporary ID_tmp.png and converted below
                    // into the two final sizes.
                    FileInfo tmpThumbFilePath = new FileInfo(Path.Combine(filePath.Split(new String[] { "media\\" }, StringSplitOptions.None)[0], "thumbnails", "media", mediaIdentifier + "_tmp.png"));

                    //  Try to download thumbnail from MediaServer 9
                    if (!DownloadFileFromUrl(tmpThumbFilePath.FullName, mediaName, thumbnailUrl))
                    {
                        // The second attempt asks for the 320x1000 variant once the 350x197 one
                        // failed.
                        thumbnailUrl = serverMediaUrl + mediaOwnerSiteIdentifier + "/" + mediaIdentifier + "_thumbnail_320x1000.png";
                        //  Retry with a different method to create thumbnail image
                        log.Info("Retrying download of media thumbnail " + mediaName + " from url " + thumbnailUrl);
                        if (!DownloadFileFromUrl(tmpThumbFilePath.FullName, mediaName, thumbnailUrl))
                        {
                            //  Failed once again, give up
                            log.Warn("Could not find thumbnail file for media: " + mediaName);
                        }
                    }

                    FileInfo thumbnailFilePath = new FileInfo( Path.Combine( filePath.Split( new String[] { "media\\" }, StringSplitOptions.None )[0], "thumbnails", "media", mediaIdentifier + ".png" ) );
                    FileInfo thumbnailFilePathLarge = new FileInfo( Path.Combine( filePath.Split( new String[] { "media\\" }, StringSplitOptions.None )[0], "thumbnails", "media", mediaIdentifier + "_300.png" ) );
                    // DownloadFileFromUrl creates the target file only after the download
                    // succeeds, so the file's existence shows whether either attempt worked.
                    if ( tmpThumbFilePath.Exists )
                    {
                        // Produces ID.png at the configured thumbnail size and ID_300.png at 300
                        // by 300 from the same temporary image, then removes the temporary file.
                        ImageConversion.ConvertImage( tmpThumbFilePath, thumbnailFilePath, PngFormat.Instance, AldeVel.Constants.ThumbnailWidth, AldeVel.Constants.ThumbnailHeight, 100, 0, AldeVel.Models.Common.FitModes.FitForceThumbnail );
                        ImageConversion.ConvertImage(tmpThumbFilePath, thumbnailFilePathLarge, PngFormat.Instance, 300, 300, 100, 0, AldeVel.Models.Common.FitModes.FitForceThumbnail);
                        //  Cleanup temporary files from server
                        tmpThumbFilePath.Delete();
                    }
                    else
                    {
                        log.Warn( "Fail to find thumbnail at server 9, will not create thumbnail files" );
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The whole response is held in memory before the file is created, so a failed request
        /// leaves no file behind. Any exception, from the request or from writing, is logged and
        /// turned into false.
        /// </summary>
        private static bool DownloadFileFromUrl(string filePath, string mediaName, string url)
        {
            try
            {
                using (var webClient = new WebClient())
                {
                    using (MemoryStream mediaMemoryStream = new MemoryStream(webClient.DownloadData(url)))
                    {
                        using (var fileStream = File.Create(filePath))
                        {
                            mediaMemoryStream.CopyTo(fileStream);
                        }
                    }
                }
                log.Info("Download completed for " + mediaName);
            }
            catch (Exception e)
            {
                log.Warn("Failed to download " + mediaName + " from url " + url + " with error " + e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates or overwrites filePath, copies the stream into it, and closes the source stream
        /// afterwards.
        /// </summary>
        private static void StreamFileToPath(string filePath, string mediaName, string mediaIdentifier, string mediaOwnerSiteIdentifier, Stream mediaStream)
        {
            if (mediaStream == null)
            {
                log.Warn("Could not find file for media " + mediaName + ", identifier " + mediaIdentifier + " in site with identifier " + mediaOwnerSiteIdentifier + " when exporting media resource");
            }
            using (var fileStream = File.Create(filePath))
            {
                mediaStream.CopyTo(fileStream);
            }
            mediaStream.Close();
        }

        /// <summary>
        /// Writes one resource as indented JSON into a GUID-named file and records it under the
        /// pluralized type-name folder. Smart flash and smart animation media go under SmartMedia
        /// instead. Type-specific helpers run before the JSON file is written and add their own
        /// bundles to the other lists.
        /// </summary>
        private static void ExportResource(ICoreMediaStorage coreMediaStorage, Resource model, string resourceName, List<Tuple<string, string>> jsonFiles, DirectoryInfo tempFolder, List<string> mediaFiles, List<string> smartMediaFiles, List<string> screenFiles, List<string> layerFiles, List<string> templateDatasourceFiles, bool sync, string serverMediaUrl, bool useScmfFormat)
        {
            //  Make it possible to filter on downloaded size
            if (model is Media && (model as Media).Size > 0)
            {
                (model as Media).FileName = (model as Media).Name;
            }
            // Serialized after FileName is set, so media with content carry their name in FileName
            // within the JSON.
            var resourceJson = JsonConvert.SerializeObject(model, Formatting.Indented);
            var zipFolder = pluralizationService.Pluralize(resourceName);
            FileInfo resourceFilePath = new FileInfo( Path.Combine( tempFolder.FullName, Guid.NewGuid().ToString() + ".json" ) );
            if ( resourceFilePath.Exists )
            {
                resourceFilePath.Delete();
            }

            if (model is Media)
            {
                // writeJson is false so this media's JSON is written only once, by the code below.
                ExportMediaResource( coreMediaStorage, mediaFiles, smartMediaFiles, jsonFiles, tempFolder, model as Media, sync, serverMediaUrl, useScmfFormat, false );
                if (( model as Media ).MediaType == MediaTypes.smartflash || ( model as Media ).MediaType == MediaTypes.smartanimation)
                {
                    // Moves the JSON next to the SmartMedia bundles that ExportMediaResource puts
                    // in smartMediaFiles.
                    zipFolder = "SmartMedia";
                }
            }
            if (model is Screen)
            {
                ExportScreen(coreMediaStorage, screenFiles, tempFolder, model as Screen);
            }
            if ( model is Layer )
            {
                ExportLayer(coreMediaStorage, layerFiles, tempFolder, model as Layer );
            }
            if (model is TemplateDatasource)
            {
                ExportTemplateDatasource(coreMediaStorage, templateDatasourceFiles, tempFolder, model as TemplateDatasource);
            }

            File.WriteAllText(resourceFilePath.FullName, resourceJson);
            log.Info("Resource \"" + model.Name + "\" exported as json");
            // Only files recorded in these lists reach the zip; writing the JSON without this line
            // would leave it out of the archive.
            jsonFiles.Add(new Tuple<string, string>(resourceFilePath.FullName, zipFolder));
        }

    }

}
