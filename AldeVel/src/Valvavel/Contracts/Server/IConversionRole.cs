/*
 * Declares a server role that converts a media booking and its content properties into published
 * media for one player identifier. It also clears that player's conversions, renders a URL to a
 * file at a given size, and exposes a feed manager.
 */
using System.Collections.Generic;
using System.IO;
using AldeVel.Models.Playlist;
using AldeVel.Server;
using Valvavel.Contracts.Server.Definitions;

namespace Valvavel.Contracts.Server
{
	public interface IConversionRole : IRole
	{
		void LogCurrentConversions();
		List<PublishedMedia> ConvertMedia(MediaBooking mediaBooking, ContentProperties properties,
			string playerIdentifier);

		List<string> ClearAllConversions(string playerIdentifier);

		void ClearIfStillEmpty(string playerIdentifier, List<string> ceIdentifiers);

		void ConvertHtml(string url, FileInfo resultingFile, int width, int height);
		void WorkListChanged();
		string PublishMediaKey(MediaBooking mediaBooking, ContentProperties properties);

		IFeedManager FeedManager { get; }
	}
}
