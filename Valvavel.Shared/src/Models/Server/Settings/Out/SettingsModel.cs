using Valvavel.Shared.Enums;

namespace Valvavel.Shared.Models.Server.Settings.Out
{
    /// <summary>
    /// Smartdata that must be defined by the API request maker (takes them from context)
    /// </summary>
    public class SettingsModel
    {
        /// <summary>
        /// Holds settings still in serialized form.
        /// </summary>
        public string JsonData { get; set; }
        /// <summary>
        /// Tells resource settings apart from system settings.
        /// </summary>
        public SettingsTypes Type { get; set; }
    }
}
