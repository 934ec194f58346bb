/*
 * Declares a single read-only IsActive flag for implementers to expose.
 */
namespace SolreVan.Contract
{
    public interface IRoleSettings
    {
        bool IsActive { get; }
    }
}
