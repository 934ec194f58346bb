/*
 * Booking states with fixed values 0 to 9; Published is 0, so a default-initialized status reads
 * as Published.
 */
namespace AldeVel.Models
{

    public enum BookingStatus
    {
        Published = 0,
        Inactive = 1,
        Draft = 2,
        WaitingForApproval = 3,
        InMediaLibrary = 4,
        InTrash = 5,
        Unknown = 6,
        Template = 7,
        Disapproved = 8,
        InPreview = 9
    }
}
