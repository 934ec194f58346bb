/*
 * Builds one shared configuration object from config/service.config beside the executing assembly,
 * binding several typed setting groups to a single raw settings store. Construction reads the
 * file, fills defaults, drops settings not known to the defaults and writes the result back, so
 * each load also rewrites the file. Instance builds it lazily under a lock, and Reload clears it
 * so the next Instance access reads the file again.
 */
using AldeVel.Models.Settings;
using Valvavel.Utils.Configuration;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Valvavel.Server.Configuration
{
    /// <summary>
    ///  To get the singleton instance of server configuration, or to reload latest config from files when running.
    /// </summary>
    [ConfigName("service")]
    public class ServerConfiguration : TypedSettings
    {
        static private ServerConfiguration _serverConfiguration = null;
        static private readonly object _instanceLock = new object();
        static private string _running = null;

        static private string _configDir = "config";

        private ServerConfiguration()
        {
            //Set internal collections
            StorageSettings = new StorageSettings();
            ServerSettings = new ServerSettings();
            WebServerSettings = new WebServerSettings();
            CacheSettings = new CacheSettings();
            SignalRSettings = new SignalRSettings();
            ServerConnectionSettings = new ServerConnectionSettings();

            // rawSettings holds the file's values; defaultSettings receives only defaults and
            // serves as the list of known settings for RemoveOldSettings.
            BaseSettings rawSettings = new BaseSettings();
            BaseSettings defaultSettings = new BaseSettings();
            
            FileInfo serviceFile = new FileInfo(Path.Combine(RunningDir, _configDir, "service.config"));
            if (serviceFile.Exists)
            {
                rawSettings.FromFile(serviceFile);

                // Text that was read but yielded no keys is treated as a syntax error: it is
                // logged with code 78 and the process exits with 78.
                if(!String.IsNullOrEmpty(rawSettings.Data) && rawSettings.GetKeys().Count() == 0)
                {
                    // Read data, but no settings not able to read. Must be syntax error.
                    Log("Syntax error in service.config. Please verify your config.", 78, EventLogEntryType.Error);
                    Environment.Exit(78);
                }
            }

            //Fill with the settings that should be used
            Settings = rawSettings;
            ServerSettings.Settings = rawSettings;
            // Each group is applied twice: to the raw store it reads from and writes to, and to
            // defaultSettings, which afterwards holds only default values.
            ServerSettings.SetAllDefault();
            defaultSettings.To<ServerSettings>().SetAllDefault();

            ServerSettings.SetupDefaultProxy();

            StorageSettings.Settings = rawSettings;
            StorageSettings.SetAllDefault();
            defaultSettings.To<StorageSettings>().SetAllDefault();

            CacheSettings.Settings = rawSettings;
            CacheSettings.SetAllDefault();
            defaultSettings.To<CacheSettings>().SetAllDefault();

            // These two groups get fresh stores, so they are neither read from nor written to
            // service.config.
            WebServerSettings.Settings = new BaseSettings();
            SignalRSettings.Settings = new BaseSettings();

            ((TypedSettings)ServerConnectionSettings).Settings = rawSettings;
            ((TypedSettings)ServerConnectionSettings).SetAllDefault();
            ((TypedSettings)defaultSettings.To<ServerConnectionSettings>()).SetAllDefault();

            RemoveOldSettings(rawSettings, defaultSettings);

            //Check that file exists, otherwise create it
            if (!serviceFile.Exists)
            {
                serviceFile.Directory.Create();
            }

            // The file is written on every load, and its folder is created first when the file was
            // missing.
            rawSettings.ToFile(serviceFile);
        }

        private void RemoveOldSettings(BaseSettings baseSettings, BaseSettings defaultSettings)
        {
            var allSettings = baseSettings.GetValues().ToList();

            // Iterates a list copy, so RemoveSetting can change the store during the loop;
            // PortalUrl and CloudServerKey are always kept, and each removal is logged with code
            // 79.
            foreach (SmartSettings setting in allSettings)
            {
                //Special hack for data from 9, not present in service.config
                if (setting.Name == "PortalUrl" || setting.Name == "CloudServerKey") continue;
                //If exists in all data then keep 
                if (defaultSettings.HasValue(setting.Name, setting.Category)) continue;

                Log("Remove obsolete setting " + setting.Category + "#" + setting.Name + " from service.config file", 79, EventLogEntryType.Information);

                baseSettings.RemoveSetting(setting.Name, setting.Category);
            }
        }

        /// <summary>
        /// All settings for server is here.
        /// </summary>
        static public ServerConfiguration Instance
        {
            get
            {
                // The constructor runs inside the lock, so concurrent first callers share one
                // instance; that construction may end the process on a bad file.
                lock (_instanceLock)
                {
                    if (_serverConfiguration == null)
                    {
                        _serverConfiguration = new ServerConfiguration();
                    }

                    return _serverConfiguration;
                }
            }
        }

        /// <summary>
        /// Get the running dir of the executable.
        /// </summary>
        static public string RunningDir
        {
            get
            {
                //Check if not initiated and do it
                if (_running == null)
                {
                    // The first module's path is the executing assembly's file, so this is its
                    // folder; the value is cached after the first call.
                    _running = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
                }

                return _running;
            }
        }

        /// <summary>
        /// Callers holding the old instance keep it; only later Instance reads get a freshly loaded
        /// one.
        /// </summary>
        static public void Reload()
        {
            lock (_instanceLock) _serverConfiguration = null;
        }

        public ServerSettings ServerSettings { get; set; }
        public StorageSettings StorageSettings { get; set; }
        public CacheSettings CacheSettings { get; set; }
        public WebServerSettings WebServerSettings { get; set; }
        public SignalRSettings SignalRSettings { get; set; }
        public ServerConnectionSettings ServerConnectionSettings { get; set; }

        /// <summary>
        /// Writes the shared raw store, which holds the values of the groups bound to it, then
        /// reapplies the proxy settings.
        /// </summary>
        public void Save()
        {
            Settings.ToFile(new FileInfo(Path.Combine(RunningDir, _configDir, "service.config")));
            ServerSettings.SetupDefaultProxy();
        }

        static private void Log(string message, int code, EventLogEntryType type)
        {
            try
            {
                // Any error writing the Windows Application event log is ignored.
                System.Diagnostics.EventLog.WriteEntry("Application", message, type, code);
            }
            catch { };
        }
    }
}
