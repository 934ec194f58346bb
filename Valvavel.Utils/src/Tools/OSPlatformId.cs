using System;
using System.Security.Principal;

namespace Valvavel.Utils.Tools
{
    /// <summary>
    /// Enum that respresents the different platform releases of Windows that we need to support.
    /// </summary>
    public enum OSPlatformId
    {
        /// <summary>
        /// The implicit values 0 to 3 follow the order of System.PlatformID's first four members.
        /// </summary>
        Win32s,
        Win32Windows,
        Win32NT,
        WinCE
    }
}
