/*
 * Base class for web managers that fills in the shared publishing flow on top of abstract URL and
 * entry hooks. PublishMediaAsync and PublishFile both turn local files into entries through
 * CreateWebEntry and get URLs from GetWebUrl. Only PublishFile calls PublishEntry. Publication
 * state is read from the ContentManager's media storage. ContentManager calls Run on every pass of
 * its loop, and here Run does nothing.
 */
using System.Collections.Generic;
using System.IO;
using log4net;
using AldeVel.Server;
using AldeVel.Services;
using Valvavel.Server.Configuration;

namespace Valvavel.Server.Managers
{
    public abstract class BaseWebManager : IWebManager
    {
        private ILog log = LogManager.GetLogger(typeof(IISWebManager));

        private ServerConfiguration conf;
        protected ContentManager contentManager;

        public BaseWebManager(ContentManager contentManager)
        {
            conf = ServerConfiguration.Instance;
            this.contentManager = contentManager;
            string baseUrl = conf.WebServerSettings.Protocol + "://localhost:" + conf.WebServerSettings.Port + "/" + conf.WebServerSettings.BaseFolder + "/";
            log.Info("Not using embedded web server. Make sure that a web server is publishing the following folder (" + ServerConfiguration.Instance.StorageSettings.GetFolder(FOLDERS.Www) + ") at the following url: " + baseUrl);
        }

        public abstract string GetWebUrl(IWebEntry entry, bool relativePaths);

        public abstract void PublishEntry(IWebEntry entry);

        public abstract IWebEntry CreateWebEntry(FileSystemInfo orgFile, string siteIdentifier, MediaStorageCategories category);

        public abstract string GetWebUrl(string identifier, string extension, string siteIdentifier, MediaStorageCategories category);

        public abstract string GetFolderUrl(MediaStorageCategories category, bool relativePath);

        public abstract void PublishFolder(DirectoryInfo folder);

        public abstract string GetWwwRootFolder(bool relativePath);

        public abstract string ConvertUrlToLocal(string url);

        /// <summary>
        /// ContentManager calls this about every 200 ms from its worker thread. Subclasses override
        /// it for periodic work.
        /// </summary>
        public virtual void Run()
        {
        }

        /// <summary>
        /// Creates an entry for each item in the Objects category and sets its Url and WebEntry. It
        /// does not call PublishEntry. The same list is changed in place and returned.
        /// </summary>
        public List<PublishedMedia> PublishMediaAsync(List<PublishedMedia> publishedMediaList, bool relativePaths)
        {
            foreach (PublishedMedia publishedMedia in publishedMediaList)
            {
                IWebEntry entry = CreateWebEntry(publishedMedia.LocalFile, publishedMedia.Media.OwnerSiteIdentifier, MediaStorageCategories.Objects);
                if (entry != null)
                {
                    publishedMedia.Url = GetWebUrl(entry, relativePaths);
                    publishedMedia.WebEntry = entry;
                }
                else
                {
                    log.Warn("Failed to create web entry from published media (" + publishedMedia.LocalFile + ")");
                }
            }
            return publishedMediaList;
        }

        /// <summary>
        /// Resolves the stored file, publishes its entry and returns a non-relative URL, because
        /// relativePaths is false.
        /// </summary>
        public string PublishFile(string identifier, string extension, string siteIdentifier, MediaStorageCategories category)
        {
            IWebEntry entry = CreateWebEntry(contentManager.MediaStorage.GetLocalFileInfo(identifier, extension, siteIdentifier, category), siteIdentifier, category);
            PublishEntry(entry);
            return GetWebUrl(entry, false);
        }

        /// <summary>
        /// Counts a file as published when the media storage reports that it exists. The state of
        /// the web server is not checked.
        /// </summary>
        public bool IsPublished(string identifier, string extension, string siteIdentifier, MediaStorageCategories category)
        {
            return contentManager.MediaStorage.Exist(identifier, extension, siteIdentifier, category);
        }
    }
}
