using System;
using System.Linq;

namespace AldeVel.Models.Events
{
	/*
	 * NOTE: We should use the same enum type located in the Seldevik.Shared insted of this enum,
	 * in the future we can convert this class into a Facade over the Valvavel.Shared enum class
	 */
	[Obsolete("Use same enum type but from Valvavel.Shared assembly")]
	public enum PlayerEventTypes
	{
		/// <summary>
		/// Members are listed out of order but have explicit values 0 to 3; the members after
		/// PlayerUpgrade continue from 3, so PlayerRestart is 4.
		/// </summary>
		PlaylistChanged = 2,
		PlayerChanged = 1,
		UnknownEvent = 0,
		PlayerUpgrade = 3,
		/// <summary>
		/// Implicit values continue from PlayerUpgrade; insert new events only at the end.
		/// </summary>
		PlayerRestart,
		ComputerRestart,
		CreateScreenshot,
		ComputerShutdown,
		ComputerWakeOnLan,
		TriggerChanged,
		PlaylistReady,
		ScreenshotCreated,
		Offline,
		Online,
		PlayerCommand,
		ClearPlaylistCache,
		PreviewPlaylistRequest,
		PreviewPlaylistReady,
		ReleaseRateLimit,
		CollectMediaStatistics,
		GlobalStateChanged
	}
}
