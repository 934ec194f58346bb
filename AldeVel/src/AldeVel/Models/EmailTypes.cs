/*
 * Kinds of email, with fixed values 0 to 4.
 */
namespace AldeVel.Models
{
    public enum EmailTypes
    {
        NewUser = 0,
        ResetPassword = 1,
        PlayerOffline = 2,
        ConfirmEmail = 3,
        UserInvitation = 4
    }
}
