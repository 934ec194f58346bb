/*
 * Kinds of resources, with explicit values from 0 to 29. Every number is used once, except 17,
 * which has two names.
 */
namespace Valvavel.Shared.Enums
{
    public enum ResourceTypes
    {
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
        /// <summary>
        /// Profile shares 17 with PlayerProfile. Parsing either name gives the same value, and
        /// converting 17 back to text may return either name.
        /// </summary>
        Profile = 17,
        Dashboard = 18,
        Server = 19,
        SiteTheme = 20,

        /// <summary>
        /// Email templates
        /// </summary>
        EmailTemplate = 21,

        /// <summary>
        /// Policies resource
        /// </summary>
        Policy = 22,

        /// <summary>
        /// Criteria
        /// </summary>
        Criteria = 23,

        /// <summary>
        /// Automation
        /// </summary>
        Automation = 24,

        /// <summary>
        /// Service plugin
        /// </summary>
        ServicePlugin = 25,
        ServiceRole = 26,
        Feed = 27,
        FeedEntry = 28,
        TagFilter = 29
    }
}
