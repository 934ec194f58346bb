/*
 * Two feed entry states; Published is 0 and so the default value.
 */
namespace AldeVel.Models.Feeds
{
	public enum FeedEntryStatus
	{
		Published,
		Inactive,
	}
}
