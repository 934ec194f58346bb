/*
 * Registers a feed by identifier and URL into a file on an interval; wait defaults to true.
 */
using System;
using System.IO;

namespace Valvavel.Contracts.Server
{
	public interface IFeedManager
	{
		void RegisterFeed(string identifier, Uri url, FileInfo destinationFile, TimeSpan refreshInterval, bool wait = true);
		void UnregisterFeed(string identifier, Uri url);
	}
}
