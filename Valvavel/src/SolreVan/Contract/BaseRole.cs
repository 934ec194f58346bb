/*
 * Loads and persists a server role's settings file and maps it to a ServiceRole model for the
 * server. InitRole builds the file path from the role name and either writes a default file or
 * reads the existing one. Reading drops settings that the role's defaults no longer define, fills
 * in missing defaults, and rewrites the file with a .bak of the old text when anything changed.
 * UpdateSettings later copies differing values from the server's role settings and saves the file
 * only when something changed.
 */
using log4net;
using SolreVan.Configuration;
using QuataVel.Server;
using QuataVel.Services.Interfaces;
using Valvavel.Shared.Enums;
using System.IO;
using System.Linq;
using System;
using AldeVel.Models.Settings;
using AldeVel.Models;

namespace SolreVan.Contract
{
    public abstract class BaseRole<T> : IRole where T : TypedSettings, IRoleSettings, new()
    {
        private T _settings;
        private FileInfo _configFile;

        private ILog log = LogManager.GetLogger(typeof(BaseRole<T>));

        public abstract string GetName();
        public T RoleSettings { get { return _settings; } }
        public abstract void Start(IValvavelPublisherService valvavelPublisherService);
        public abstract void Stop();
        public abstract AldeVel.Models.ServerRoleType RoleType { get; }

        protected virtual T CreateDefaultFile(FileInfo file)
        {
            var baseSettings = new BaseSettings();
            var settings = baseSettings.To<T>();
            settings.SetAllDefault();
            baseSettings.ToFile(file);
            return settings;
        }
        protected virtual T CreateFromFile(FileInfo file)
        {
            var raw = File.ReadAllText(file.FullName);
            
            var baseSettings = new BaseSettings();
            baseSettings.FromFile(file);

            var before = baseSettings.ToJsonString();
            var settings = baseSettings.To<T>();

            var changesInSettings = RemoveOldSettings(baseSettings);
            
            settings.SetAllDefault();
            var after = baseSettings.ToJsonString();
            if (changesInSettings || before != after)
            {
                File.WriteAllText(file + ".bak", raw);
                baseSettings.ToFile(file);
            }
            return settings;
        }

        /// <summary>
        /// Objects that no longer need to be persisted in each role's config should be removed from the base settings json before
        /// loading it as a typed role settings object. Otherwise, the base settings file will contain obsolete data indefinitely.
        /// </summary>
        private bool RemoveOldSettings(BaseSettings baseSettings)
        {
            var anyChange = false;
            // A fresh settings object filled with the role's defaults is the template: a stored
            // setting whose name and category it lacks is removed. Snapshotting the values with
            // ToList lets settings be removed while looping.
            var defaultBaseSettings = new BaseSettings();
            defaultBaseSettings.To<T>().SetAllDefault();

            foreach (var setting in baseSettings.GetValues().ToList())
            {
                //Always keep Portal URL and allow overrides via command line param
                if (setting.Name is "PortalUrl" or "CloudServerKey") continue;
                
                if (!defaultBaseSettings.HasValue(setting.Name, setting.Category))
                {
                    log.Info($"remove obsolete setting {setting.Category}#{setting.Name} from settings file");
                    baseSettings.RemoveSetting(setting.Name, setting.Category);
                    anyChange = true;
                }
            }

            return anyChange;
        }

        public virtual void InitRole()
        {
            // The file lives in the configuration storage folder and is named from the lowercased
            // role name, e.g. GetName() returning "Media" gives "mediaRole.config".
            _configFile = new FileInfo(Path.Combine(ServerConfiguration.Instance.StorageSettings.GetFolder(FOLDERS.Configuration).FullName, GetName().ToLower() + "Role.config"));
            if (!_configFile.Exists)
            {
                _settings = CreateDefaultFile(_configFile);
            }
            else
            {
                _settings = CreateFromFile(_configFile);
            }
        }

        public ServiceRole ToModel()
        {
            // Id 0 is passed; the name, active flag, role type and raw settings come from this
            // role.
            return new ServiceRole(
                0, 
                GetName(),
                _settings.IsActive,
                this.RoleType,
                _settings.Settings);
        }
        public bool IsActive
        {
            get
            {
                return _settings.IsActive;
            }
        }

        public virtual void PromoteRoleToPrimary() { }

        /// <summary>
        /// Only keys present in the server's settings are compared; keys that exist only locally
        /// keep their values. The file is written only when at least one value differed, and the
        /// return value reports whether it was.
        /// </summary>
        public virtual bool UpdateSettings(BaseSettings serviceSettings, ServiceRole role)
        {
            bool isUpdated = false;
            foreach (var key in role.Settings.GetKeys())
            {
                string localValue = RoleSettings.Settings.GetValue(key);
                string serverValue = role.Settings.GetValue(key);

                if (localValue != serverValue)
                {
                    RoleSettings.Settings.SetValue(key, serverValue);
                    isUpdated = true;
                }
            }
            
            if(isUpdated)
                RoleSettings.SaveToFile(_configFile);
            return isUpdated;
        }
    }
}
