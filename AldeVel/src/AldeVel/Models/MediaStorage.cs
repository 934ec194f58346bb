/*
 * Groups storage figures as long values: total, free, used and system storage, plus a media count.
 */
namespace AldeVel.Models
{
    public class MediaStorage
    {
        public long TotalStorage { get; set; }
        public long FreeStorage { get; set; }
        public long UsedStorage { get; set; }
        public long SystemStorage { get; set; }
        public long MediaCount { get; set; }
    }
}
