/*
 * Declares a plain enum of 23 named members with implicit values 0 through 22 in declaration
 * order, so inserting or reordering members shifts the numeric values of those after it.
 */
namespace SolreVan.Configuration
{
    public enum FOLDERS
    {
        Configuration,
        Log,
        Temp,
        Running,
        Www,
        Sites,
        Tools,
        Templates,
        Plugins,
        Playlist,
        Upload,
        ScreenLayoutThumbnails,
        LayerThumbnails,
        PlayerThumbnails,
        ScreenThumbnails,
        MediaThumbnails,
        Resources,
        BookingThumbnails,
        FeedThumbnails,
        ScreenLayoutThemeThumbnails,
        SiteThemeThumbnails,
        PlayerPackages,
        PlayerLogs
    }
}
