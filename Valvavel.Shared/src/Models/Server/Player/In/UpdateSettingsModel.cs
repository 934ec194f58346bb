/*
 * Inbound settings update: SmartSetting entries from Models.Settings plus an Overwrite flag.
 */
using Valvavel.Shared.Models.Settings;
using System.Collections.Generic;

namespace Valvavel.Shared.Models.Server.Player.In
{
    public sealed class UpdateSettingsModel
    {
        public bool Overwrite { get; set; }
        public ICollection<SmartSetting> Settings { get; set; }
    }
}
