using System.IO;
using Valvavel.Utils.Zwf.Feed;

namespace Valvavel.Utils.Zwf
{
    /// <summary>
    /// Adds widget steps on top of IZwfHandler: key and value pairs for defaults and smart fields,
    /// building the edit and play files, and saving feeds.
    /// </summary>
    public interface IWgtHandler:IZwfHandler
    {
        /// <summary>
        /// Add default value to the template (localStorage)
        /// </summary>
        /// <param name="key">Key</param>
        /// <param name="value">Value</param>
        void AddDefaultValue(string key, string value);
		/// <summary>
		/// Build the files necessary to edit the ZWF
		/// </summary>
        void BuildEditingFile();
		/// <summary>
		/// Add Smart field value
		/// </summary>
		/// <param name="key">Key</param>
		/// <param name="value">Value</param>
        void AddSmartValue(string key, string value);
		/// <summary>
		/// Builds the files necessary to preview or publish the ZWF
		/// </summary>
        void BuildPlayFile();
		/// <summary>
		/// Get ZWF folder
		/// </summary>
		/// <returns>ZWF folder</returns>
        DirectoryInfo GetFolder();

        /// <summary>
        /// Save json rss data
        /// </summary>
        /// <param name="feedsData">Feeds</param>
        void SaveFeeds(string[] feedsData);
    }
}
