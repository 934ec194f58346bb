/*
 * Names three cleanup choices with fixed integer values, None being 2.
 */
using AldeVel.Services;

namespace Valvavel.Server.Managers
{
    public enum CleanupActions
    {
        RemoveFilesNotUsedByPlayer = 0,
        RemoveOldMediaFiles = 1,
        None = 2
    }
}
