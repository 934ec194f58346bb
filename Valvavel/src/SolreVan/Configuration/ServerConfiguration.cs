/*
 * Lazily builds one shared ServerConfiguration from "service.config" in the config folder under
 * the running directory. The same file-backed BaseSettings is handed to five typed settings
 * groups, and each fills in its missing defaults. A second, empty BaseSettings receives only the
 * defaults from the same groups and then serves as the list of known keys. RemoveOldSettings drops
 * any key outside that list, and the file is then written back. A non-empty file that yields no
 * keys ends the process with exit code 78, and Reload discards the cached instance so the next
 * Instance access reads the file again.
 */
using System.IO;

using Valvavel.Utils.Configuration;

using AldeVel.Models.Settings;

using System.Diagnostics;
using System;
using System.Reflection;
using System.Linq;
using AldeVel.Models;

namespace SolreVan.Configuration
{
    /// <summary>
    /// Configurations.
    /// </summary>
    [ConfigName("service")]
    public class ServerConfiguration : TypedSettings
    {
        private static ServerConfiguration _serverConfiguration = null;

        private static string _running = null;
        private static string _configDir = Valvavel.Utils.Constants.CONFIG_FOLDER;

        private ServerConfiguration()
        {
            StorageSettings = new StorageSettings();
            ServerSettings = new ServerSettings();
            SecurityTokenServiceSettings = new SecurityTokenServiceSettings();
            AutoProvisioningTokenSettings = new AutoProvisioningTokenSettings();
            ServerConnectionSettings = new ServerConnectionSettings();

            BaseSettings fileSettings = new BaseSettings();
            BaseSettings defaultSettings = new BaseSettings();
            // The path is the running directory, then the config folder, then "service.config".
            var confFile = new FileInfo(Path.Combine(RunningDir, _configDir, "service.config"));

            if (confFile.Exists)
            {
                fileSettings.FromFile(confFile);

                // the service.config file contains data and cannot be parsed so check the settings
                if (!string.IsNullOrEmpty(fileSettings.Data) && fileSettings.GetKeys().Count() == 0)
                {
                    Log("Syntax error in service.config. Please verify your config.", 78, EventLogEntryType.Error);
                    // The error is logged to the Application event log before exiting; Log
                    // swallows its own failures, so the exit still happens.
                    Environment.Exit(78);
                }
            }

            // Save writes this same object, so it must be the file-backed instance and not the
            // defaults-only one.
            Settings = fileSettings;

            ServerSettings.Settings = fileSettings;
            // Defaults are applied to the loaded file first, so the proxy setup below sees the
            // stored proxy values plus defaults for any that are missing.
            ServerSettings.SetAllDefault();
            // Applying the same group's defaults to the empty defaultSettings records every key
            // this group knows; RemoveOldSettings compares against it.
            defaultSettings.To<ServerSettings>().SetAllDefault();
            ServerSettings.SetupDefaultProxy();

            StorageSettings.Settings = fileSettings;
            StorageSettings.SetAllDefault();
            defaultSettings.To<StorageSettings>().SetAllDefault();

            SecurityTokenServiceSettings.Settings = fileSettings;
            SecurityTokenServiceSettings.SetAllDefault();
            defaultSettings.To<SecurityTokenServiceSettings>().SetAllDefault();

            ServerConnectionSettings.Settings = fileSettings;
            ServerConnectionSettings.SetAllDefault();
            defaultSettings.To<ServerConnectionSettings>().SetAllDefault();

            AutoProvisioningTokenSettings.Settings = fileSettings;
            AutoProvisioningTokenSettings.SetAllDefault();
            defaultSettings.To<AutoProvisioningTokenSettings>().SetAllDefault();

            // This must follow all five groups; otherwise keys belonging to a group not yet
            // defaulted would count as obsolete and be deleted.
            RemoveOldSettings(fileSettings, defaultSettings);

            // create default config file
            if (!confFile.Exists)
            {
                confFile.Directory.Create();           
            }
            // The file is rewritten on every construction, so added defaults and removed keys are
            // persisted at once.
            fileSettings.ToFile(confFile);
        }

        /// <summary>
        /// this should update the old config file to new settings format, remove obsolete
        /// entries from old settings
        /// </summary>
        /// <param name="baseSettings"></param>
        /// <param name="defaultSettings"></param>
        private void RemoveOldSettings(BaseSettings baseSettings, BaseSettings defaultSettings)
        {
            // The values are copied to a list first, because RemoveSetting changes baseSettings
            // while the loop runs.
            var oldValues = baseSettings.GetValues().ToList();

            foreach (SmartSettings setting in oldValues)
            {
                // A key is kept when defaultSettings has the same name in the same category, or
                // when it is PortalUrl or CloudServerKey, which no group defaults. For example, a
                // leftover "Service#OldFlag" is logged and removed.
                if (setting.Name != "PortalUrl" && setting.Name != "CloudServerKey" && !defaultSettings.HasValue(setting.Name, setting.Category))
                {
                    Log($"Remove obsolete setting {setting.Category}#{setting.Name} from service.config file", 79, EventLogEntryType.Information);
                    baseSettings.RemoveSetting(setting.Name, setting.Category);

                }
            }
        }

        public static ServerConfiguration Instance
        {
            get
            {
                // The first access runs the full load, defaulting and rewrite of the file; later
                // accesses return the cached object until Reload.
                if (_serverConfiguration == null)
                {
                    _serverConfiguration = new ServerConfiguration();
                }
                return _serverConfiguration;
            }
        }

        public static string RunningDir
        {
            get
            {
                if (_running == null)
                {
                    // The result is the directory of the executing assembly's first module,
                    // computed once and cached for the process.
                    _running = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
                }
                return _running;
            }
        }

        public static void Reload()
        {
            _serverConfiguration = null;
        }

        public ServerSettings ServerSettings { set; get; }
        public StorageSettings StorageSettings { set; get; }
        public SecurityTokenServiceSettings SecurityTokenServiceSettings { set; get; }
        public AutoProvisioningTokenSettings AutoProvisioningTokenSettings { set; get; }
        public ServerConnectionSettings ServerConnectionSettings { set; get; }

        public void Save()
        {
            // The proxy is reapplied after writing, so a saved proxy change also updates
            // WebRequest.DefaultWebProxy.
            Settings.ToFile(new FileInfo(Path.Combine(RunningDir, _configDir, "service.config")));
            ServerSettings.SetupDefaultProxy();
        }

        static void Log(string message, int code, EventLogEntryType type)
        {
            try
            {
                // Every exception is swallowed, for example when the event log can't be written,
                // so logging can't stop startup.
                System.Diagnostics.EventLog.WriteEntry("Application", message, type, code);
            }
            catch
            {
            }
        }
    }
}
