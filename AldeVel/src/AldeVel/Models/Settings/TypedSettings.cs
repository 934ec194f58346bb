/*
 * Base class for the typed settings classes. Both methods delegate to the Settings bag, so it must
 * be assigned before either is called.
 */
using System.IO;
using Newtonsoft.Json;

namespace AldeVel.Models.Settings
{
    public abstract class TypedSettings
    {
        public virtual void SetAllDefault()
        {
            Settings.SetAllDefault(this);
        }

        public virtual void SaveToFile(FileInfo _configFile)
        {
            Settings.ToFile(_configFile);
        }
        public BaseSettings Settings { get; set; }
    }
}
