/*
 * Kinds of feed, with Unknown as the zero default value.
 */
namespace Valvavel.Utils.Zwf.Feed
{
    public enum FeedTypes
    {
        Unknown,
        Rss,
        Podcast
    }
}
