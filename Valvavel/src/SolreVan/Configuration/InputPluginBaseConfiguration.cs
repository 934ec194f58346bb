/*
 * Keeps a plugin's settings in one BaseSettings that is tied to a ".config" file named after the
 * type argument T and stored in the config folder beside the executing assembly. The constructor
 * resolves that path, then either reads the existing file or writes a new one, and calls
 * SetAllDefault with this instance in both cases. The typed properties below read and write that
 * shared BaseSettings under an empty category. When a stored value can't be parsed, the property
 * falls back to a fixed default. Changes reach disk only when Save is called.
 */
using System;
using AldeVel.Models.Settings;
using System.IO;
using Valvavel.Utils.Configuration;
using Valvavel.Utils;
using System.Reflection;

namespace SolreVan.Configuration
{
    public interface IInputPluginBaseConfiguration
    {
        bool IsActive { get; set; }
        TimeSpan RetryOnErrorInterval { get; set; }

        void Save();
    }

    public abstract class InputPluginBaseConfiguration<T> : IInputPluginBaseConfiguration
    {
        private string _fileName = null;
        private BaseSettings _settings;

        /// <summary>
        /// This runs before any derived constructor body, so it uses typeof(T) rather than the
        /// runtime type to pick the file. When the file is missing, defaults are applied first so
        /// that the newly written file already holds them.
        /// </summary>
        public InputPluginBaseConfiguration()
        {
            _settings = new BaseSettings();

            if (File.Exists(GetFileName()))
            {
                _settings.FromFile(new FileInfo(GetFileName()));
                _settings.SetAllDefault(this);
            }
            else
            {
                _settings.SetAllDefault(this);
                _settings.ToFile(new FileInfo(GetFileName()));
            }
        }

        public void Save()
        {
            _settings.ToFile(new FileInfo(GetFileName()));
        }

        /// <summary>
        /// The result is cached in _fileName as the full path, so only the first call reads
        /// attributes and touches the disk. For example, a T named "FooConfig" with no ConfigName
        /// attribute resolves to "&lt;assembly dir&gt;/&lt;CONFIG_FOLDER&gt;/FooConfig.config".
        /// </summary>
        private string GetFileName()
        {
            if (string.IsNullOrEmpty(_fileName))
            {
                // The first ConfigName attribute found on T wins; later ones are ignored.
                foreach (System.Attribute attr in System.Attribute.GetCustomAttributes(typeof(T)))
                {
                    if (attr is ConfigName)
                    {
                        _fileName = (attr as ConfigName).GetName();
                        break;
                    }
                }

                if (string.IsNullOrEmpty(_fileName))
                {
                    _fileName = typeof(T).Name;
                }

                _fileName += ".config";

                var path = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
                var configPath = Path.Combine(path, Valvavel.Utils.Constants.CONFIG_FOLDER);
                var configDirectory = new DirectoryInfo(configPath);
                // The folder is created here, before any read or write, so the first ToFile in the
                // constructor has a directory to write to.
                if (!configDirectory.Exists) configDirectory.Create();
                _fileName = Path.Combine(configPath, _fileName);         
            }
            return _fileName;
        }

        public TimeSpan RetryOnErrorInterval
        {
            get
            {
                TimeSpan time;

                try
                {
                    // The default is 20 seconds, stored as "00:00:20".
                    time = TimeSpan.Parse(_settings.GetValue("RetryOnErrorInterval", "", new TimeSpan(0, 0, 0, 20, 0).ToString(), "timespan"));
                }
                catch (Exception)
                {
                    // An unparsable stored value is overwritten in memory with the 20-second
                    // default, so the next Save writes the repaired value.
                    _settings.SetValue("RetryOnErrorInterval", new TimeSpan(0, 0, 0, 20, 0).ToString());
                    time = new TimeSpan(0, 0, 0, 20, 0);
                }
                return time;
            }

            set
            {
                _settings.SetValue("RetryOnErrorInterval", value.ToString());
            }
        }

        public BaseSettings Settings
        {
            get { return _settings; }
        }

        public virtual bool IsActive
        {
            get
            {
                try
                {
                    return bool.Parse(_settings.GetValue("IsActive", "", true.ToString(), "bool"));
                }
                catch (Exception)
                {
                    // An unreadable flag is replaced in memory by true, like the interval above.
                    _settings.SetValue("IsActive", true.ToString());
                    return true;
                }
            }

            set
            {
                _settings.SetValue("IsActive", value.ToString());
            }
        }
    }
}
