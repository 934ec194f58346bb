using System;

namespace AldeVel.Models.Base
{
	/// <summary>
	/// The between serialization and deserialization through binary serialization (BinaryFormatter) we
	/// are using System.Runtime.Serialization.ReflectionEngineCompatibility as a helper so that the
	/// resource types will be backwards compatible. However, for the type System.Runtime.Serialization.ReflectionEngineCompatibility
	/// to work it require us to have the original values set exactly as they are. (ServicePlugin = 25,
	/// ServiceRole = 26, Feed = 27, FeedEntry = 28, TagFilter = 29,)
	/// </summary>
	[Obsolete("Use the new version of this enum located in the Valvavel.Shared assembly")]
	public enum ResourceTypes
	{
		/// <summary>
		/// Values are explicit because binary serialization depends on them staying exactly the
		/// same.
		/// </summary>
		Group = 0,
		Player = 1,
		Screen = 2,
		ScreenLayout = 3,
		Layer = 4,
		User = 5,
		MediaItem = 6,
		Site = 7,
		UserProfile = 8,
		MediaLibraryFolder = 9,
		DataSource = 10,
		Trigger = 11,
		TriggerView = 12,
		LayerProfile = 13,
		Booking = 14,
		License = 15,
		MediaServer = 16,
		PlayerProfile = 17,
		/*
		 * Keep the Profile but let it have the same value as PlayerProfile
		 */
		Profile = 17,
		/// <summary>
		/// Values from 18 onward must not shift, because Profile duplicates 17 rather than taking a
		/// new number.
		/// </summary>
		Dashboard = 18,
		Server = 19,
		SiteTheme = 20,
		EmailTemplate = 21,
		Policy = 22,
		Criteria = 23,
		Automation = 24,
		/// <summary>
		/// These values must stay exactly as listed, as the summary above requires.
		/// </summary>
		ServicePlugin = 25,
		ServiceRole = 26,
		Feed = 27,
		FeedEntry = 28,
		TagFilter = 29,
	};

}
