using System;
using System.Security.Principal;

namespace Valvavel.Utils.Tools
{
    /// <summary>
    /// Enum that represents the different supported suites of products for the different platforms that we support.
    /// 
    /// See <see cref="http://msdn.microsoft.com/en-us/library/ff793406.aspx"/> for details.
    /// </summary>
    [Flags]
    public enum OSSuites
    {
        /// <summary>
        /// These are flags and combine with bitwise OR, e.g. Enterprise | Terminal = 18. Each value
        /// is a single bit.
        /// </summary>
        None = 0,
        SmallBusiness = 1,
        Enterprise = 2,
        BackOffice = 4,
        Communications = 8,
        Terminal = 16,
        SmallBusinessRestricted = 32,
        EmbeddedNT = 64,
        Datacenter = 128,
        SingleUserTS = 256,
        Personal = 512,
        Blade = 1024,
        EmbeddedRestricted = 2048
    }
}
