/*
 * Inbound metadata as a list of string pairs, so names may repeat.
 */
using System.Collections.Generic;

namespace Valvavel.Shared.Models.Server.Player.In
{
    public sealed class UpdateMetadataModel
    {
        public List<KeyValuePair<string, string>> MetaDataEntries { get; set; }
    }
}
