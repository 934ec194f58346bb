using System;
using System.Collections.Generic;
using System.IO;
using Valvavel.Utils.Zwf.Feed;
using AldeVel.Models.Settings;

namespace Valvavel.Utils.Zwf
{
    /// <summary>
    /// Contract for one ZWF type. Start.xhtml, Edit.xhtml and Settings.settings are reached through
    /// the Get...File methods and prepared by PrepareForStartup and PrepareForEdit. Many methods
    /// read a given SXML file. GetDefaultDuration goes with IsUserEditableTime, which tells whether
    /// the user may change that duration. ApplyDefaultSettings writes settings chosen while editing
    /// back into the ZWF configuration.
    /// </summary>
    public interface IZwfHandler
    {
		/// <summary>
		/// Gets the FileInfo representing the Startup HTML file (Start.xhtml)
		/// </summary>
		/// <returns>The FileInfo representing the Startup HTML file (Start.xhtml)</returns>
		FileInfo GetStartupFile();

		/// <summary>
		/// Gets the FileInfo representing the Edit HTML file (Edit.xhtml)
		/// </summary>
		/// <returns>The FileInfo representing the Edit HTML file (Edit.xhtml)</returns>
		FileInfo GetEditFile();

        /// <summary>
        /// Gets the FileInfo representing the Settings file (Settings.settings)
        /// </summary>
        /// <returns>The FileInfo representing the Settings file (Settings.settings)</returns>
        FileInfo GetSettingsFile();

        /// <summary>
        /// Prepare the ZWF to be used in the Startup screen (Start.xhtml)
        /// </summary>
        /// <param name="sxmlFile">SXML file</param>
        void PrepareForStartup(FileInfo sxmlFile);

		/// <summary>
		/// Prepare the ZWF to be used in the Edit mode (Edit.xhtml)
		/// </summary>
		void PrepareForEdit();

        /// <summary>
        /// Create a SXML file based in the ZWF support files.
        /// </summary>
        FileInfo CreateSxmlFile();

		/// <summary>
		/// Get the default duration of the ZWF.
		/// </summary>
		/// <param name="sxmlFile">SXML file</param>
		/// <returns>The default duration of the ZWF</returns>
		TimeSpan GetDefaultDuration(FileInfo sxmlFile);

        /// <summary>
        /// Returns the default tag list for this type of media
        /// </summary>
        /// <returns></returns>
        string GetDefaultTags();

		/// <summary>
		/// Get to know if the ZWF allows the user to set the duration time.
		/// </summary>
		/// <returns>True if the ZWF needs user correction</returns>
		bool IsUserEditableTime();

        /// <summary>
        /// Gets the list of feeds used in the ZWF
        /// </summary>
        /// <returns>The list of feeds used in the ZWF</returns>
        List<IZwfFeed> GetFeeds(FileInfo sxmlFile);

        /// <summary>
        /// Gets if the ZWF allows to be previewed
        /// </summary>
        /// <returns>True if the ZWF allows to be previewed</returns>
        bool IsPreviewEnabled();

        /// <summary>
        /// Gets if the ZWF allows to be preloaded
        /// </summary>
        /// <returns>True if the ZWF allows to be preloaded</returns>
        bool IsPreloadEnabled();

		/// <summary>
		/// Gets the version of ZHTML used to build the ZWF
		/// </summary>
		/// <returns>The version of ZHTML used to build the ZWF</returns>
        string Version();

        /// <summary>
        /// Push to the ZWF configuration the settings assigned previously during it's edition in Player
        /// </summary>
        /// <param name="sxmlFile">SXML file</param>
        /// <param name="settings">Settings collection to apply</param>
        void ApplyDefaultSettings(FileInfo sxmlFile, BaseSettings settings);

        /// <summary>
        /// Returns the name to show for this ZWF; the contract sets no format for it.
        /// </summary>
        string GetDisplayName();
    }
}
