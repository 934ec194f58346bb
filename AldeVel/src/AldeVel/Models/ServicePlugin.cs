/*
 * Describes a plugin of a service: its module name, active and all-sites flags, plugin type,
 * settings with their template, and input data type. The full constructor sets every field
 * declared here except IsAvailableForAllSites, which stays false.
 */
using AldeVel.Models.Settings;
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class ServicePlugin : Resource
    {
        public string ModuleName { get; set; }

        public bool IsActive { get; set; }

        public bool IsAvailableForAllSites { get; set; }

        public ServicePluginType PluginType { get; set; }

        public BaseSettings Settings { get; set; }

        public string SettingsTemplate { get; set; }

        public InputDataTypes DataType { get; set; }

        public ServicePlugin() : base()
        {
        }

        public ServicePlugin(int id, string name, string moduleName, bool isActive, ServicePluginType pluginType, BaseSettings settings, string settingsTemplate, InputDataTypes dataType) : base()
        {
            Id = id;
            Name = name;
            ModuleName = moduleName;
            IsActive = isActive;
            PluginType = pluginType;
            Settings = settings;
            SettingsTemplate = settingsTemplate;
            DataType = dataType;
        }
    }
}
