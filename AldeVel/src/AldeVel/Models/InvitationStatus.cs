/*
 * Invitation states; Pending is 0 and so is the default.
 */
namespace AldeVel.Models
{
    public enum InvitationStatus
    {
        Pending = 0,
        Accepted = 1,
        Declined = 2,
        Expired = 3,
    }
}
