/*
 * Holds counts of screens per state, such as online, offline, recently offline, inactive, legacy,
 * unsupported, retired and missing licenses, plus a total. No code here relates the separate
 * counts to TotalCount.
 */
using AldeVel.Models.Base;

namespace AldeVel.Models.Status
{
    public class ScreenStatus : Base.Entity
    {
        public int Offline { get; set; }
        public int Online { get; set; }
        public int MissingLicenses { get; set; }
        public int RecentlyOffline { get; set; }
        public int TotalCount { get; set; }
        public int Inactive { get; set; }
        public int Legacy { get; set; }
        public int Unsupported { get; set; }
        public int Retired { get; set; }

        public ScreenStatus()
        { }
    }
}
