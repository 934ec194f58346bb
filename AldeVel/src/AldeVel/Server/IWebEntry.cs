/*
 * Declares a web entry holding a source file, retry time and storage keys, with a COPY or WAIT
 * action and Publish and Stop calls.
 */
using System;
using System.IO;
using AldeVel.Services;

namespace AldeVel.Server
{
	public enum Action
	{
		COPY,
		WAIT
	}

	public interface IWebEntry
	{
		FileSystemInfo OrgFile { get; set; }
		DateTime RetryTime { get; set; }
		string Identifier { get; set; }
		string SiteIdentifier { get; set; }
		string Extension { get; set; }
		MediaStorageCategories Category { get; }
		Action Action { get; }
		void Publish();
		void Stop();
	}
}
