/*
 * Conversion states for MediaItemModel.ConversionStatus, with values 0 to 3.
 */
namespace Valvavel.Shared.Enums
{
    public enum MediaStatuses
    {
        Done = 0,
        Converting = 1,
        Failed = 2,
        Updating = 3
    }
}
