/*
 * Declares media storage in which an identifier, an extension, a site identifier and a
 * MediaStorageCategories value together locate one stored file or folder. Callers add files or
 * folders under those keys, then read them back as a local FileInfo, a Stream, a URL, a last-write
 * time or an existence check. The same keys drive copying, moving, renaming, replacing and
 * deleting, and whole site folders can be copied with identifier mappings.
 */
using System.Collections.Generic;
using System.IO;

namespace AldeVel.Services
{
	/// <summary>
	/// Values run from 0, but Playlist is pinned to 4, so 3 is unused and the members after it take
	/// 5 through 13; inserting a member before Playlist would shift the values of all members above
	/// it.
	/// </summary>
	public enum MediaStorageCategories
	{
		Media,
		ScreenLayoutThumbnails,
		LayerThumbnails,
		Playlist = 4,
		PlayerThumbnails,
		ScreenThumbnails,
		BookingThumbnails,
		MediaThumbnails,
		FeedThumbnails,
		ScreenLayoutThemeThumbnails,
		SiteThemeThumbnails,
		SiteRoot,
		TemplateDatasourceThumbnails
	}

	public interface ICoreMediaStorage
	{

		void AddFile(string identifier, string extension, string siteIdentifier, MediaStorageCategories category, FileInfo sourceFile);

		void AddFolder(string identifier, string extension, string siteIdentifier, MediaStorageCategories category, DirectoryInfo sourceFolder);

		FileInfo ZipFolder(string identifier, string siteIdentifier, MediaStorageCategories category);

		/// <summary>
		/// Unlike the keyed overload above, this one places the file by a plain folder string, with
		/// no identifier, site or category.
		/// </summary>
		void AddFile(FileInfo sourceFile, string folder);

		void DeleteFile(string identifier, string extension, string siteIdentifier, MediaStorageCategories category);

		FileInfo GetLocalFileInfo(string identifier, string extension, string siteIdentifier, MediaStorageCategories category);

		Stream GetFile(string identifier, string extension, string siteIdentifier, MediaStorageCategories category);

		string GetMediaUrl(string identifier, string extension, string siteIdentifier, MediaStorageCategories category);

		/// <summary>
		/// Receives the URL already in hand together with the usual keys, and returns a string;
		/// UrlScheme, declared further down, is a settable scheme on the same storage.
		/// </summary>
		string GetValidSchemeMediaUrl(string originalMediaUrl, string identifier, string extension, string siteIdentifier, MediaStorageCategories category);

		System.DateTime GetLastWriteTime(string identifier, string extension, string siteIdentifier, MediaStorageCategories category);

		bool Exist(string identifier, string extension, string siteIdentifier, MediaStorageCategories category);

		string GetFolderUrl(MediaStorageCategories category);

		string GetRootFolderUrl(bool relativePath);

		/// <summary>
		/// Moves between sites only: identifier and extension stay the same while the site
		/// identifier changes from old to new; takes no category and returns a success flag.
		/// </summary>
		bool MoveMedia(string identifier, string extension, string siteIdentifier, string oldSiteIdentifier);

		bool CopyMedia(string oldIdentifier, string oldExtension, string oldSiteIdentifier, string identifier,
			string extension, string siteIdentifier);

		/// <summary>
		/// Takes an extension for the target only, not for the source, and no category.
		/// </summary>
		void CopyThumbnail(string oldIdentifier, string oldSiteIdentifier, string identifier, string extension,
			string siteIdentifier);

		/// <summary>
		/// Will Replace the new file with the old file if it's not equal to null otherwise will delete the new file
		/// </summary>
		/// <param name="oldIdentifier"></param>
		/// <param name="oldExtension"></param>
		/// <param name="oldSiteIdentifier"></param>
		/// <param name="identifier"></param>
		/// <param name="extension"></param>
		/// <param name="siteIdentifier"></param>
		/// <param name="oldMediaStorageCategory"></param>
		/// <param name="mediaStorageCategory"></param>
		/// <returns></returns>
		bool ReplaceFile(string oldIdentifier, string oldExtension, string oldSiteIdentifier, string identifier,
			string extension, string siteIdentifier, MediaStorageCategories oldMediaStorageCategory = MediaStorageCategories.Media
			, MediaStorageCategories mediaStorageCategory = MediaStorageCategories.Media);

		bool RenameMedia(string identifier, string extension, string siteIdentifier, string newIdentifier,
			string newExtension);

		bool RenameMediaFolder(string identifier, string siteIdentifier, string newIdentifier);

		/// <summary>
		/// Renames within a category without a site identifier, and gives only a new identifier, so
		/// the extension is kept.
		/// </summary>
		bool RenameThumbnail(string identifier, string extension, MediaStorageCategories category, string newIdentifier);

		string UrlScheme { get; set; }
		void DeleteFolder(string identifier, string siteIdentifier, MediaStorageCategories category);

		List<string> GetRelativeFilePaths(string identifier, string siteIdentifier, MediaStorageCategories category);

		/// <summary>
		/// mappings holds one string-to-string dictionary per category, while mediaMapping maps
		/// strings to untyped objects.
		/// </summary>
		void CopySiteFolder(string siteIdentifier, string newSiteIdentifier, Dictionary<MediaStorageCategories, Dictionary<string, string>> mappings, Dictionary<string, object> mediaMapping);
	}
}
