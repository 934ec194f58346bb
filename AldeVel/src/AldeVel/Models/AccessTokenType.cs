/*
 * Enumerates two access token kinds, with explicit values 0 and 1.
 */
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public enum AccessTokenType
    {
        Jwt = 0,
        Reference = 1
    }
}
