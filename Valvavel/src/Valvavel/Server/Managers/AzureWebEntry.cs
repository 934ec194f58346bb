/*
 * Describes one file or folder to be published through an AzureWebManager and carries its
 * category, action, retry time, identifier, extension and site identifier. Stop and Publish hand
 * the entry back to the manager it was built with.
 */
using System;
using System.IO;
using AldeVel.Services;
using AldeVel.Server;

namespace Valvavel.Server.Managers
{
    public class AzureWebEntry : AldeVel.Server.IWebEntry
    {
        private AzureWebManager WebManager;
 

        /// <summary>
        /// A new entry starts with Action Add and a RetryTime of DateTime.MinValue, which is
        /// earlier than any real time.
        /// </summary>
        public AzureWebEntry(AzureWebManager webManager, FileSystemInfo orgFile, MediaStorageCategories category,string siteIdentifier)
        {
            this.WebManager = webManager;
            this.OrgFile = orgFile;
            this.RetryTime = DateTime.MinValue;
            this.Action = AldeVel.Server.Action.Add;
            this.Category = category;

            // A file is split into name and extension, so "clip.mp4" gives Identifier "clip" and
            // Extension ".mp4". A folder keeps its whole name as Identifier and gets an empty
            // Extension.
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
            this.SiteIdentifier = siteIdentifier;
        }

        #region IWebEntry Members

        public MediaStorageCategories Category
        {
            get;
            set;
        }

        public DateTime? LastWriteTime;

        public AldeVel.Server.Action Action
        {
            get;set;
        }

        public FileSystemInfo OrgFile
        {
            get;
            set;
        }

        public DateTime RetryTime
        {
            get;
            set;
        }

        public string Identifier
        {
            get; set;
        }

        public string Extension
        {
            get; set;
        }

        public string SiteIdentifier
        {
            get; set;
        }


        public void Stop()
        {
            WebManager.Stop(this);
        }

        public void Publish()
        {
            WebManager.PublishEntry(this);
        }

        #endregion
    }
}
