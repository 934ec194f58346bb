/*
 * Describes one feed by its name, source URL, file name, kind and refresh interval.
 */
using System;

namespace Valvavel.Utils.Zwf.Feed
{
    public interface IZwfFeed
    {
        string Name { get; set; }
        string Url { get; set; }
        string FileName { get; set; }
        FeedTypes FeedType { get; set; }
        TimeSpan RefreshInterval { get; set; }
    }
}
