/*
 * Event kinds exchanged with players. Each event has an explicit number from 0 to 20.
 */
namespace Valvavel.Shared.Enums
{
    public enum PlayerEventTypes
    {
        /// <summary>
        /// These are declared out of numeric order. The explicit values, not their position, give
        /// each event its number.
        /// </summary>
        PlaylistChanged = 2,
        PlayerChanged = 1,

        /// <summary>
        /// Default value of events (not used on server)
        /// </summary>
        UnknownEvent = 0,
        /// <summary>
        /// From here, values 3 to 20 run in order without gaps.
        /// </summary>
        PlayerUpgrade = 3,
        PlayerRestart = 4,
        ComputerRestart = 5,
        CreateScreenshot = 6,
        ComputerShutdown = 7,
        ComputerWakeOnLan = 8,
        TriggerChanged = 9,
        PlaylistReady = 10,
        ScreenshotCreated=11,
        Offline=12,
        Online = 13,
        PlayerCommand = 14,
        ClearPlaylistCache = 15,
        PreviewPlaylistRequest=16,
        PreviewPlaylistReady=17,
        ReleaseRateLimit = 18,
        CollectMediaStatistics = 19,
        GlobalStateChanged = 20,
    }
}
