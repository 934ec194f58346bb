namespace Valvavel.Shared.Expansions
{
    /// <summary>
    /// Easily compose expansions
    /// </summary>
    public static class ExpansionsComposer
    {
        /// <summary>
        /// Add expansion by type
        /// </summary>
        /// <param name="expand"></param>
        /// <param name="expansion"></param>
        /// <returns></returns>
        public static string AddExpansion(this string expand, string expansion)
        {
            // A null, empty or whitespace input is replaced rather than joined, so there is never
            // a leading comma.
            if (string.IsNullOrWhiteSpace(expand))
            {
                expand = expansion;
            }
            else
            {
                // Duplicates are not removed; for example "settings".AddExpansion("settings")
                // gives "settings,settings".
                expand = expand + ',' + expansion;
            }
            return expand;
        }
    }
}
