using System.IO;

namespace Valvavel.Contracts.Server
{
	/// <summary>
	/// Folders the server uses for tools, temporary files, imports and templates.
	/// </summary>
	public interface IDirectorySettings
	{
		DirectoryInfo ToolsFolder { get; }

		DirectoryInfo TempFolder { get; }

		/// <summary>
		/// Destination when importing media and having to convert, resize and etc the media to
		/// streamable content.
		/// </summary>
		DirectoryInfo DestinationFolder { get; }

		/// <summary>
		/// Original folder for all media that is unknown, from external sources from import folders and
		/// also uploaded medias.
		/// </summary>
		DirectoryInfo OriginalFolder { get; }

		DirectoryInfo TemplatesFolder { get; }

		/// <summary>
		/// Local web URLs served for templates and other content.
		/// </summary>
		string LocalWwwTemplatesUrl { get; }

		string LocalWwwUrl { get; }
	}
}
