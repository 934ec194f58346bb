using System;
using System.ComponentModel.DataAnnotations;

namespace AldeVel.Models
{
    /// <summary>
    /// Server-side job record keyed by a string Identifier instead of an int Id.
    /// </summary>
    public class ServerTask
    {
        [Key]
        public string Identifier { get; set; }
        public string Name { get; set; }
        public string OwnerSiteIdentifier { get; set; }
        public string OwnerSiteName { get; set; }
        public ServerTaskTypes ServerTaskType { get; set; }
        public DateTimeOffset CreatedDate { get; set; }
        /// <summary>
        /// A null value means no timestamp has been recorded yet.
        /// </summary>
        public DateTimeOffset? LastSeenDate { get; set; }
        public DateTimeOffset? TaskFinishedDate { get; set; }
        /// <summary>
        /// Null until measured; QueueTime and RunTime are stored, not computed here.
        /// </summary>
        public TimeSpan? QueueTime { get; set; }
        public TimeSpan? RunTime { get; set; }
        /// <summary>
        /// Free-form strings; their format depends on ServerTaskType.
        /// </summary>
        public string Extra { get; set; }
        public string Data { get; set; }
        public ServerTaskStatuses ServerTaskStatus { get; set; }
        public string AssignedTo { get; set; }
        public string AssignedToName { get; set; }

        /// <summary>
        /// This field is used to connect tasks with a resource (such as a Screen)
        /// using Guids
        /// </summary>
        public string ResourceIdentifier { get; set; }

        /// <summary>
        /// In some cases we can make use of a different type, but we don't want to 
        /// make an entirely new type, we should instead rely on one generic type
        /// and use this Type as a sub type of that type
        /// 
        /// Example: ScreenshotTaskTypes
        /// </summary>
        public int ServerTaskSecondaryType { get; set; }
    }
}
