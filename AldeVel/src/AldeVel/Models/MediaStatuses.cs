/*
 * Media processing states; zero, the default, is Done.
 */
namespace AldeVel.Models
{
    public enum MediaStatuses
    {
        Done = 0,
        Converting = 1,
        Failed = 2,
        Updating = 3
    }
}
