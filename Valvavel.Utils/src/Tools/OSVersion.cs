namespace Valvavel.Utils.Tools
{
    /// <summary>
    /// An enum that represents the most important versions that we need to distinguish between.
    /// </summary>
    public enum OSVersion
    {
        /// <summary>
        /// Values come from position, so inserting or reordering members shifts every stored or
        /// compared number after that point.
        /// </summary>
        Win32s,
        Win95,
        Win98,
        WinME,
        WinNT351,
        WinNT4,
        Win2000,
        WinXP,
        Win2003,
        WinXPx64,
        WinCE,
        Vista,
        Win2008,
        Win2008R2,
        Win7,
        Win8,
        Win2012
    }
}
