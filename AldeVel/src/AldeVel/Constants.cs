/*
 * Gathers fixed values that the program shares: server and database identifiers, booking tag
 * names, thumbnail sizes, license feature names, default layout CSS, and date and time bounds.
 * Const members are fixed at compile time. The DateTime and TimeSpan members are static readonly
 * fields. They are filled by their initializers or by the static constructor before any static
 * member is first used.
 */
using System;

namespace AldeVel
{
    public class Constants
    {
        /// <summary>
        /// Being const, these strings are copied into every assembly that uses them when it is
        /// compiled, so changing one here means rebuilding those assemblies too.
        /// </summary>
        public const string ServerServiceName = "Valvavel Sync 10";
        public const string ServerName = "Valvavel Sync";
        public const string ConfigName = "BelsaZa";
        public const string ServerVersion = "11.3.0.*";
        public const string ServerFileVersion = "11.3.0";
        public const string DatabaseVersion = "10.276";

        /// <summary>
        /// DateTime and TimeSpan values cannot be const in C#, so these bounds are readonly and
        /// assigned once in the static constructor.
        /// </summary>
        public static readonly DateTime MinDateTime;
        public static readonly DateTime MaxDateTime;
        public const string VideoInputTag = "[VIDEO_INPUT]";
        public const string QuickPublishPrimaryBookingInstanceTag = "QuickPublishPrimaryBookingInstance";
        public const string QuickPublishRssBookingInstanceTag = "QuickPublishRssBookingInstance";
        public const string LayoutBookingTag = "LayoutBooking";
        public const string NoHistoryBookingTag = "NoHistory";
        public const string TagDelimiter = ",";
        /// <summary>
        /// 640 by 360 keeps a 16:9 ratio (640 / 16 = 40 = 360 / 9), while the small thumbnail is
        /// square.
        /// </summary>
        public const int ThumbnailWidth = 640;
        public const int ThumbnailHeight = 360;
        public const int SmallThumbnailWidth = 300;
        public const int SmallThumbnailHeight = 300;
        /// <summary>
        /// EndOfDay stops at 23:59:59 with no fractional seconds, so a time such as 23:59:59.5
        /// compares as later than it.
        /// </summary>
        public static readonly TimeSpan StartOfDay;
        public static readonly TimeSpan EndOfDay;
        public const string LicenseFeatureSMSUP_OK = "SMSUP_OK";
        public const string LicenseFeatureSharedLicense = "SHARE";
        public const string ScreenLayoutDefaultAppliedCss = ".layer-panel-title{line-height:normal;display:none}.layer-panel,.layer-panel-content{position:relative;text-align:center;box-sizing:border-box;padding:0}.screen{position:relative;background-color:#000}.layer-panel-content{width:100%;height:100%;font-size:0;overflow:hidden;background-color:transparent;-webkit-box-shadow:none;-moz-box-shadow:none;box-shadow:none;padding:0}.layer-panel-content *{width:100%;height:100%;-webkit-background-size:contain!important;background-size:contain!important}.full-screen-layer{font-size:0;text-align:center;overflow:hidden;position:absolute}.layer-fitmode-fill .layer-panel-content *{-webkit-background-size:100% 100%!important;background-size:100%!important}.background-image{width:100%;height:100%;position:absolute;left:0;top:0;z-index:0}";
        public const string TemplateDatasourceReplacePrefix = "_replace_";

        static Constants()
        {
            MinDateTime = new DateTime(1997, 2, 12);
            MaxDateTime = new DateTime(2050, 1, 1);
            StartOfDay = new TimeSpan(0, 0, 0);
            EndOfDay = new TimeSpan(23, 59, 59);
        }

        public static readonly TimeSpan ScheduleStartTime = new TimeSpan(7, 0, 0);
        public static readonly TimeSpan ScheduleEndTime = new TimeSpan(18, 0, 0);
        public static readonly string AllWeekCronLimit = "0 0/0 1-23/0 ? * MON,TUE,WED,THU,FRI,SAT,SUN/1 /1";

        /// <summary>
        /// The private constructor stops code outside the class from creating instances, so members
        /// are reached through the type name.
        /// </summary>
        private Constants()
        {}
    }
}
