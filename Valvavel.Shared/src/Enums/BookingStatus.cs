/*
 * Booking states with explicit values 0 to 9, so each name keeps a fixed number.
 */
namespace Valvavel.Shared.Enums
{
    public enum BookingStatus
    {
        Published =0,
        Inactive =1,
        Draft =2,
        WaitingForApproval =3,
        InMediaLibrary =4,
        InTrash =5,
        Unknown =6,
        Template = 7,
        Disapproved = 8,
        InPreview = 9
    }
}
