using System;

namespace Valvavel.Utils.Tools
{
    /// <summary>
    /// Enum representing the Windows architectures that we need to recognize.
    /// </summary>
    public enum OSArchitecture { x86, x64 };
}
