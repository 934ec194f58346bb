namespace Valvavel.Shared.Enums
{
    public enum MediaStorageCategory
    {
        Media = 0,
        ScreenLayoutThumbnails = 1,
        LayerThumbnails = 2,
        /// <summary>
        /// The value 3 is not used; keep the existing numbers when adding members.
        /// </summary>
        Playlist = 4,
        PlayerThumbnails = 5,
        ScreenThumbnails = 6,
        BookingThumbnails = 7,
        MediaThumbnails = 8,
        FeedThumbnails = 9,
        ScreenLayoutThemeThumbnails = 10,
        SiteThemeThumbnails = 11,

        /// <summary>
        /// A root of media storage (is a json file describing all of the previously commented media until this one was shared leading to this one)
        /// </summary>
        SiteRoot = 12
    }
}
