/*
 * Holds the timing of a schedule: an absolute start and end, an optional cron-based recurrence
 * with its limit and repeat count, a duration, a recurring start and end given as TimeSpan values,
 * and flags for active, permanent, all-day and overriding the screen's active time. Every property
 * is marked [Patchable].
 */
using System;
using AldeVel.Attributes;
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class Schedule : Entity
    {
        [Patchable]
        public DateTimeOffset StartTime { get; set; }

        [Patchable]
        public DateTimeOffset EndTime { get; set; }

        [Patchable]
        public bool IsCronInterval { get; set; }

        [Patchable]
        public string CronLimit { get; set; }

        [Patchable]
        public int RepeatCount { get; set; }

        [Patchable]
        public TimeSpan Duration { get; set; }

        /// <summary>
        /// Checks if a schedule can be cron interval and repeat count
        /// </summary>
        [Patchable]
        public bool IsPermanent { get; set; }

        [Patchable]
        public TimeSpan RecurringStartTime { get; set; }

        [Patchable]
        public TimeSpan RecurringEndTime { get; set; }

        [Patchable]
        public bool IsActive { get; set; }

        [Patchable]
        public bool OverrideScreenActiveTime { get; set; }

        [Patchable]
        public bool IsAllDayBooking { get; set; }

        public Schedule() : base()
        {
        }
    }
}
