/*
 * Layer profile kinds valued 0 to 7; Unknown is 0, distinct from None at 3.
 */
namespace AldeVel.Models
{
    public enum LayerProfileTypes
    {
        Unknown = 0,
        Primary = 1,
        Rss = 2,
        None = 3,
        Background = 4,
        Dependent = 5,
        Overlay = 6,
        Text = 7
    }
}
