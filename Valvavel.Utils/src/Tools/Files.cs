using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Valvavel.Utils.Tools
{
    public static class Files
    {
        /// <summary>
        /// Gives the local Users group full control of a file or folder, so that the service and
        /// the signed-in user can both change it. Access lists are Windows' own; elsewhere the
        /// file keeps its mode.
        /// </summary>
        public static void AllowAllUsersAccess(FileSystemInfo info)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return;
            }

            var users = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
            if (info is DirectoryInfo directory)
            {
                var security = directory.GetAccessControl();
                security.AddAccessRule(new FileSystemAccessRule(users, FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
                directory.SetAccessControl(security);
            }
            else if (info is FileInfo file)
            {
                var security = file.GetAccessControl();
                security.AddAccessRule(new FileSystemAccessRule(users, FileSystemRights.FullControl, AccessControlType.Allow));
                file.SetAccessControl(security);
            }
        }
    }
}
