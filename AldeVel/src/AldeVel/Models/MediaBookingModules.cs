namespace AldeVel.Models
{
    /// <summary>
    /// The numbering starts at 1, so 0 is not a defined module.
    /// </summary>
    public enum MediaBookingModules
    {
        LOCAL_FILE = 1,

        URL = 2,

        /// <summary>
        /// Media library
        /// </summary>
        MEDIA_LIBRARY = 3,

        /// <summary>
        /// RSS
        /// </summary>
        RSS = 4,

        /// <summary>
        /// This is the default for PlayerUpgrade plugin
        /// </summary>
        PLAYER_UPGRADE = 5,

        VIDEO_STREAM = 6,

        /// <summary>
        /// This is the default for ServiceUpgrade plugin
        /// </summary>
        SERVICE_UPGRADE = 7,

        /// <summary>
        /// Used for taking screenshots.
        /// </summary>
        SCREENSHOT = 8,

        /// <summary>
        /// Plugins might be used to import content into the system. This is the default.
        /// </summary>
        IMPORT = 9,
        /// <summary>
        /// Kept separate from LOCAL_FILE, which is 1.
        /// </summary>
        LOCAL_CONVERTED_FILE = 10
    }
}
