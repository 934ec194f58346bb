using AldeVel.Models.Settings;
using Valvavel.Utils;
using System.Collections.Concurrent;

namespace Valvavel.Server.Configuration
{
    /// <summary>
    /// Each member's int value is its position, so inserting or reordering members renumbers the
    /// ones after it.
    /// </summary>
    public enum FOLDERS { Configuration, Log, Temp, Running, Www, Sites, Tools, Templates, Plugins, Playlist, Upload, ScreenLayoutThumbnails, LayerThumbnails, PlayerThumbnails, ScreenThumbnails, MediaThumbnails, Resources, BookingThumbnails, FeedThumbnails, ScreenLayoutThemeThumbnails, SiteThemeThumbnails, PlayerPackages, PlayerLogs }
}
