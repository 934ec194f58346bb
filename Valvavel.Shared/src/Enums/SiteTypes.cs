/*
 * Site kinds: Normal is 0 and the default, Root is 1.
 */
namespace Valvavel.Shared.Enums
{
    public enum SiteTypes
    {
        Normal = 0,
        Root = 1,
    }
}
