/*
 * Three login modes; AD_SSI is 0 and Standard is 2.
 */
namespace AldeVel.Models
{
    public enum LoginMode
    {
        AD_SSI = 0,
        AD_Authenticate = 1,
        Standard = 2
    }
}
