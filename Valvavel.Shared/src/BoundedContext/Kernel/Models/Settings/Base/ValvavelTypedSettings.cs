/*
 * Holds a settings instance for typed subclasses; Serialized returns that instance's settings as
 * JSON text.
 */
using Valvavel.Shared.Models.Server.Settings.Base;

namespace BoundedContext.Kernel.Models.Settings.Base
{
    public abstract class ValvavelTypedSettings
    {
        public BaseValvavelSettings Settings { get; set; }

        public string Serialized => this.Settings.SerializedSettings;
    }
}
