/*
 * Names the four office components that a caller can choose between.
 */
namespace Valvavel.Utils.Tools
{
    public enum OfficeComponent
    {
        Word,
        Excel,
        PowerPoint,
        Outlook
    }
}
