/*
 * Enumerates booking priority levels as consecutive integers from zero.
 */
namespace AldeVel.Models
{
    public enum BookingPriority
    {
        Undefined = 0,
        Low,
        Normal,
        High,
        Urgent,
        /// <summary>
        /// Jumps to 10, leaving 5 to 9 unused after Urgent.
        /// </summary>
        InternalBlackScreen = 10
    }
}
