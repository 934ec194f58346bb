using System;

namespace Valvavel.Utils.Tools
{
    /// <summary>
    /// Enum that identifies which type is the installed version of Windows. More precise identifications are given in the OSSuites enum.
    /// </summary>
    public enum OSProductType
    {
        /// <summary>
        /// Invalid is 0; Workstation, DomainController and Server are 1 to 3.
        /// </summary>
        Invalid,
        Workstation,
        DomainController,
        Server
    }
}
