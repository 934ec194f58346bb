/*
 * Names specific OS builds by their build numbers, with None as zero.
 */
namespace Valvavel.Utils.Tools
{
    public enum OSBuildNumber
    {
        None = 0,
        Win2000SP4 = 2195,
        WinXPSP2 = 2600,
        Win2003SP1 = 3790
    }
}
