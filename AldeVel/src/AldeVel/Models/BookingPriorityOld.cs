/*
 * Obsolete booking priority scale: fallback at -1, base levels 1 to 4, internal black screen at
 * 10. Each override level is its base level plus 10, so Low 1 becomes OverrideLow 11.
 */
using System;

namespace AldeVel.Models
{
    [Obsolete("BookingPriorityOld is deprecated, please use BookingPriority and ToBookingPriority extension instead.")]
    public enum BookingPriorityOld
    {
        FallbackImage = -1,
        Undefined = 0,
        Low = 1,
        Normal = 2,
        High = 3,
        Urgent = 4,
        InternalBlackScreen = 10,

        // Override priorities
        OverrideLow = 11,
        OverrideNormal = 12,
        OverrideHigh = 13,
        OverrideUrgent = 14,
    }
}
