namespace Valvavel.Shared.Enums
{
    /// <summary>
    /// Stored by name in folder settings, so renaming a member makes stored values fall back to
    /// Standard.
    /// </summary>
    public enum MergeType
    {
        /// <summary>
        /// Takes one from each site from oldest to newest and fills the playlist of the specified take
        /// </summary>
        Shuffle = 0,

        /// <summary>
        /// Takes all of all of them
        /// </summary>
        Standard = 1,
    }
}
