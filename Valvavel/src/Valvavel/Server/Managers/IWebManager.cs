/*
 * Declares an internal contract for publishing media files and folders, and for mapping
 * identifiers, storage categories and URLs to web or local locations.
 */
using Valvavel.Server.Managers;
using AldeVel.Server;
using AldeVel.Services;
using System;
using System.Collections.Generic;
using System.IO;

namespace Valvavel.Server.Managers {
    interface IWebManager {
        /// <summary>
        /// Despite its name, this returns a list directly rather than a task.
        /// </summary>
        List<PublishedMedia> PublishMediaAsync(List<PublishedMedia> files, Boolean relativePaths);
        string PublishFile(string identifier, string extension, string siteIdentifier, MediaStorageCategories category);
        void Run();
        /// <summary>
        /// This takes the same four-part file key as PublishFile and IsPublished.
        /// </summary>
        string GetWebUrl(string identifier, string extension, string siteIdentifier, MediaStorageCategories category);
        Boolean IsPublished(string identifier, string extension, string siteIdentifier, MediaStorageCategories category);
        string GetFolderUrl(MediaStorageCategories category, bool relativePath);
        void PublishFolder(DirectoryInfo folder);
        string GetWwwRootFolder(Boolean relativePath);
        string ConvertUrlToLocal(string url);
    }
}
