namespace Valvavel.Shared.Enums
{
    /// <summary>
    /// FolderMediaBookingElementSettings stores this as its name, so renaming a member breaks
    /// values already stored.
    /// </summary>
    public enum DurationType
    {
        /// <summary>
        /// Standard use duration of the media player adds by default,
        /// This value 0
        /// </summary>
        Standard = 0,

        /// <summary>
        /// Automatic duration initialized based on valvavel media, in second,
        /// this value is 10
        /// </summary>
        Auto = 1,
    }
}
