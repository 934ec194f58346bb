using Valvavel.Server.Configuration;
using AldeVel.Server;
using AldeVel.Services;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Valvavel.Server.Managers
{
	/// <summary>
	/// ContentPublisher that publishes material to azure blob storage account
	/// </summary>
	public class AzureWebManager : BaseWebManager
	{
        private IISWebManager localWebManager;     


        private log4net.ILog log = log4net.LogManager.GetLogger(typeof(AzureWebManager));

		public AzureWebManager(ContentManager contentManager) : base(contentManager)
		{
            this.localWebManager = new IISWebManager(contentManager);
        }

		public override void PublishEntry(IWebEntry entry)
        {
			//For media storage all files are media files
			if (entry.OrgFile is FileInfo)
			{
				// Files always go to media storage; folders only when widgets are published to the
				// cloud.
				this.contentManager.MediaStorage.AddFile(entry.Identifier, entry.Extension, entry.SiteIdentifier, entry.Category, entry.OrgFile as FileInfo);
			}
			else if(ServerConfiguration.Instance.StorageSettings.PublishWidgetsOnAzure)
			{
				this.contentManager.MediaStorage.AddFolder(entry.Identifier, entry.Extension, entry.SiteIdentifier, entry.Category, entry.OrgFile as DirectoryInfo);
			}
			//else -- local widgets provide a folder with all files already in the wwwroot folder
		}

		public override IWebEntry CreateWebEntry(FileSystemInfo orgFile, string siteIdentifier, MediaStorageCategories category)
        {
            //Several folders are published online to add conten not included in the server such as web widgtes, since we need a webserver to at least run content
            //(However, most content do not need to be published if "PublishWidgetsOnAzure is false".)
            if (ServerConfiguration.Instance.StorageSettings.PublishWidgetsOnAzure || orgFile is FileInfo)
            {
                return new AzureWebEntry(this, orgFile, category, siteIdentifier);
            }
            else
            {
                return localWebManager.CreateWebEntry(orgFile, siteIdentifier, category);
            }
        }

		public override string GetWebUrl(IWebEntry entry, bool relativePaths)
		{
			//This must be overridden due to the fact that widgetfolder content is online on azure
			if (entry.OrgFile is FileInfo || (ServerConfiguration.Instance.StorageSettings.PublishWidgetsOnAzure && !ServerConfiguration.Instance.StorageSettings.LocalMediaRewriteToAzureEnabled))
			{
				string baseUrl = "";
				if (relativePaths)
				{
					string baseCategory = entry.Category.ToString().ToLower();
					string siteId = entry.SiteIdentifier != null ? entry.SiteIdentifier + "/" : "";
					// Example: Media, site "s1", "abc" + ".png" gives "../media/s1/abc.png".
					baseUrl = "../"+baseCategory + "/" + siteId + entry.Identifier + entry.Extension;
				}
				else
				{
					baseUrl = this.contentManager.MediaStorage.GetMediaUrl(entry.Identifier, entry.Extension, entry.SiteIdentifier, entry.Category);
				}

				if ((entry.OrgFile is FileInfo))
				{
					return baseUrl;
				}

				// Published folders are widgets, so the URL points at their entry page.
				return baseUrl + "/index.html";
			}
			else
			{
				// Always asks the local manager for an absolute URL, whatever relativePaths says.
				return localWebManager.GetWebUrl(entry, false);
			}
		}

		/// <summary>
		/// Returns the absolute url address on the media storage of the requested resource.
		/// </summary>
		public override string GetWebUrl(string identifier, string extension, string siteIdentifier, MediaStorageCategories category)
		{
			return this.contentManager.MediaStorage.GetMediaUrl(identifier, extension, siteIdentifier, category);
		}

		public override string GetFolderUrl(MediaStorageCategories category, bool relativePath)
		{
			if (relativePath)
			{
				string baseCategory = category.ToString().ToLower();
				return "../" + baseCategory + "/";
			}

			return this.contentManager.MediaStorage.GetFolderUrl(category);
		}

		public override void PublishFolder(DirectoryInfo folder)
		{
			// Files are added in parallel, so AddFile must be thread safe; subfolders are not
			// published.
			Parallel.ForEach(folder.GetFiles(),
				file => { this.contentManager.MediaStorage.AddFile(file, folder.Name.ToLower()); });
		}

		public override string GetWwwRootFolder(bool relativePath)
		{
			return this.contentManager.MediaStorage.GetRootFolderUrl(relativePath);
		}

		internal void Stop(AzureWebEntry azureWebEntry)
		{
		
		}

        public override string ConvertUrlToLocal(string url)
        {
            string rootUrl = this.localWebManager.GetWwwRootFolder(false);
            string azureUrl = this.contentManager.MediaStorage.GetRootFolderUrl(false);

            // Swaps the storage root URL for the local one; a URL with no match is returned
            // unchanged.
            return url.Replace(azureUrl, rootUrl);
        }
    }
}
