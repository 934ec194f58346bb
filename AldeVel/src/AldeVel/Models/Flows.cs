/*
 * Flow kinds with implicit values, from AuthorizationCode 0 to Custom 5.
 */
namespace AldeVel.Models
{
    public enum Flows
    {
        AuthorizationCode,
        Implicit,
        Hybrid,
        ClientCredentials,
        ResourceOwner,
        Custom
    }
}
