namespace Valvavel.Shared.Enums
{
    /// <summary>
    /// API output on settings types
    /// </summary>
    public enum SettingsTypes
    {
        /// <summary>
        /// Used in SettingsModel.Type.
        /// </summary>
        ResourceSettings = 0,
        SystemSettings = 1
    }
}
