using Valvavel.Server.Configuration;
using AldeVel.Server;
using AldeVel.Services;
using System;
using System.IO;

namespace Valvavel.Server.Managers
{
    public class WebEntry : IWebEntry
    {
        /// <summary>
        /// The constructor always replaces this default with the lower-cased category name.
        /// </summary>
        private string folder = "media";

        public WebEntry(FileSystemInfo orgFile, MediaStorageCategories category, string siteIdentifier)
        {
            OrgFile = orgFile;
            folder = category.ToString().ToLower();
            RetryTime = DateTime.MinValue;
            Action = AldeVel.Server.Action.Create;
            Category = category;
            // A file splits into name and extension, for example "a.b.mp4" gives Identifier "a.b"
            // and Extension ".mp4"; a directory keeps its whole name and an empty extension.
            if (orgFile is FileInfo)
            {
                Extension = OrgFile.Extension;
                Identifier = Path.GetFileNameWithoutExtension(OrgFile.Name);
            }
            else
            {
                Extension = "";
                Identifier = OrgFile.Name;
            }
            SiteIdentifier = siteIdentifier;
        }

        public AldeVel.Server.Action Action
        {
            get;
            set;
        }

        public FileSystemInfo OrgFile
        {
            get;
            set;
        }

        /// <summary>
        /// A new FileInfo is built on every read from the current configuration, at
        /// Www/&lt;category&gt;/&lt;Identifier&gt;&lt;Extension&gt;.
        /// </summary>
        public FileInfo WebFile
        {
            get
            {
                return new FileInfo(Path.Combine(Path.Combine(ServerConfiguration.Instance.StorageSettings.GetFolder(FOLDERS.Www).FullName, folder), (Identifier + Extension)));
            }
        }

        public DateTime RetryTime
        {
            get;
            set;
        }

        public MediaStorageCategories Category
        {
            get;
            set;
        }

        public string Identifier
        {
            get;
            set;
        }

        public string Extension
        {
            get;
            set;
        }

        public string SiteIdentifier
        {
            get;
            set;
        }

        public void Stop()
        {
            // Do nothing yet
        }

        public void Publish()
        {
        }
    }

    public class IISWebManager : BaseWebManager
    {
        private log4net.ILog log = log4net.LogManager.GetLogger(typeof(IISWebManager));

        public IISWebManager(ContentManager contentManager) : base(contentManager)
        {
        }

        public override void PublishEntry(IWebEntry entry)
        {
        }

        /// <summary>
        /// Directory entries are served through their index page, so "/index.html" is added only
        /// when OrgFile is not a file.
        /// </summary>
        public override string GetWebUrl(IWebEntry wEntry, bool relativePaths)
        {
            string url = contentManager.MediaStorage.GetMediaUrl(wEntry.Identifier, wEntry.Extension, wEntry.SiteIdentifier, wEntry.Category);
            if (wEntry.OrgFile is FileInfo)
                return url;

            return url + "/index.html";
        }

        public override IWebEntry CreateWebEntry(FileSystemInfo orgFile, string siteIdentifier, MediaStorageCategories category)
        {
            return new WebEntry(orgFile, category, siteIdentifier);
        }

        public override string GetWebUrl(string identifier, string extension, string siteIdentifier, MediaStorageCategories category)
        {
            // A null site leaves out the site segment; an empty site string still adds a lone "/".
            string subSite = siteIdentifier != null ? siteIdentifier + "/" : "";
            return this.GetFolderUrl(category, false) + subSite + identifier + extension;
        }

        public override string GetFolderUrl(MediaStorageCategories category, bool relativePath)
        {
            string folder = category.ToString().ToLower();

            return GetFolderUrl(relativePath, folder + "/");
        }

        public static string GetFolderUrl(bool relativePath, string folderWithSlash)
        {
            if (relativePath)
                return "../" + folderWithSlash;


            string ip;
            if (string.IsNullOrEmpty(ServerConfiguration.Instance.ServerSettings.HostName))
                ip = ServerConfiguration.Instance.ServerSettings.IPAddress.ToString();
            else
                ip = ServerConfiguration.Instance.ServerSettings.HostName;

            return ServerConfiguration.Instance.WebServerSettings.Protocol + "://" + ip + ":" + ServerConfiguration.Instance.WebServerSettings.Port + "/" + ServerConfiguration.Instance.WebServerSettings.BaseFolder + "/" + folderWithSlash;
        }

        /// <summary>
        /// The target folder takes the source folder's lower-cased name. Directories are created
        /// before files are copied so every destination folder exists; each path is mapped by
        /// replacing the source root with the target root, and files of the same name are
        /// overwritten.
        /// </summary>
        public override void PublishFolder(DirectoryInfo folder)
        {
            DirectoryInfo target = new DirectoryInfo(Path.Combine(ServerConfiguration.Instance.StorageSettings.GetFolder(FOLDERS.Www).FullName, folder.Name.ToLower()));
            if (!target.Exists)
                target.Create();

            foreach (string dirPath in System.IO.Directory.GetDirectories(folder.FullName, "*",
                SearchOption.AllDirectories))
                System.IO.Directory.CreateDirectory(dirPath.Replace(folder.FullName, target.FullName));

            //Copy all the files & Replaces any files with the same name
            foreach (string newPath in System.IO.Directory.GetFiles(folder.FullName, "*.*",
                SearchOption.AllDirectories))
                System.IO.File.Copy(newPath, newPath.Replace(folder.FullName, target.FullName), true);
        }

        public override string GetWwwRootFolder(bool relativePath)
        {
            return GetFolderUrl(relativePath, "");
        }

        public override string ConvertUrlToLocal(string url)
        {
            return url;
        }
    }
}
