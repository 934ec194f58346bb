/*
 * Carries a statistic report as plain properties. Start and end are kept as strings rather than
 * dates, and one entry ties player, media, booking and channel identifiers to an int count and a
 * long duration.
 */
namespace AldeVel.Entities
{
    public class StatisticReport
    {
        #region public properties
        public string start { get; set; }
        public string end { get; set; }
        public StatisticReportEntry entry { get; set; }
        #endregion
    }

    public class StatisticReportEntry
    {
        #region public properties
        public string playerIdentifier { get; set; }
        public string playerName { get; set; }
        public string mediaType { get; set; }
        public string mediaIdentifier { get; set; }
        public string bookingIdentifier { get; set; }
        public string channelIdentifier { get; set; }
        public int count { get; set; }
        public long duration { get; set; }
        #endregion
    }
}
