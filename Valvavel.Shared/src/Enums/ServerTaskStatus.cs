/*
 * Task states with implicit values 0 to 6; reordering renumbers them.
 */
namespace Valvavel.Shared.Enums
{
    public enum ServerTaskStatus
    {
        Queued,
        Running,
        Finished,
        RunFailed,
        Aborted,
        Failed,
        Cancelled
    }
}
