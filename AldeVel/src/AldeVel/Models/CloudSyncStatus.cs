/*
 * States for cloud-synced resources; zero, the default, means Synced.
 */
namespace AldeVel.Models
{
    public enum CloudSyncStatus
    {
        Synced = 0,
        Failed = 1,
        TokenInvalid = 2,
        Deleted = 3,
        Updating = 4,
        AddWatchFailed = 5,
        Trashed = 6
    }
}
