/*
 * Keeps a plugin's settings in a per-type file and exposes typed timing and activation values over
 * it. The constructor resolves the file path through GetFileName, then either loads the file or
 * fills defaults and writes them out at once, so a first start leaves a file on disk. Property
 * setters and the fallback paths in getters change only the in-memory BaseSettings held in
 * _settings. Nothing reaches the file until Save is called. Settings hands out the store held in
 * that field.
 */
using AldeVel.Models.Settings;

using System;
using System.IO;
using System.Reflection;

namespace Valvavel.Server.Configuration
{
    /// <summary>
    /// T is used only to pick the file name, through its ConfigName attribute or its type name.
    /// </summary>
    public abstract class PluginBaseConfiguration<T> : IPluginBaseConfiguration
    {
        /// <summary>
        /// Full path of the settings file. It is filled on the first GetFileName call and reused
        /// after that.
        /// </summary>
        private string _fileName;
        private BaseSettings _settings;

        public PluginBaseConfiguration()
        {
            _settings = new BaseSettings();
            if (File.Exists(GetFileName()))
            {
                _settings.FromFile(new FileInfo(GetFileName()));
            }
            else
            {
                // This instance is passed while a derived constructor body has not yet run, since
                // base constructors run first, so any state that body sets up is not in place for
                // SetAllDefault.
                _settings.SetAllDefault(this);
                _settings.ToFile(new FileInfo(GetFileName()));
            }
        }

        /// <summary>
        /// Writes the current in-memory settings to the resolved file. This is the only place after
        /// construction where changes reach disk.
        /// </summary>
        public void Save()
        {
            _settings.ToFile(new FileInfo(GetFileName()));
        }

        private string GetFileName()
        {
            // Only the first call does the attribute lookup and creates the folder; later calls
            // return the cached full path.
            if (string.IsNullOrEmpty(_fileName))
            {
                // The first ConfigName attribute found on T wins. An empty name from it falls
                // through to the type name below.
                foreach (var attr in Attribute.GetCustomAttributes(typeof(T)))
                {
                    if (attr is Valvavel.Utils.Configuration.ConfigName)
                    {
                        _fileName = ((Valvavel.Utils.Configuration.ConfigName)attr).GetName();
                        break;
                    }
                }
                if (String.IsNullOrEmpty(_fileName))
                {
                    _fileName = typeof(T).Name;
                }
                // Example: a T named MyPlugin with no attribute gives MyPlugin.config.
                _fileName += ".config";
                // The folder is config beside the assembly that contains this base class, not the
                // plugin's own assembly. CodeBase is a URI, so LocalPath turns it into a file
                // system path.
                var path = Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath), "config");
                var dir = new DirectoryInfo(path);
                // The folder is created here so the constructor's first ToFile has somewhere to
                // write.
                if (!dir.Exists)
                {
                    dir.Create();
                }
                _fileName = Path.Combine(path, _fileName);

            }
            return _fileName;
        }

        public TimeSpan RetryOnErrorInterval
        {
            get
            {
                try
                {
                    // The default goes in as TimeSpan text, 20 seconds as 00:00:20, and is parsed
                    // back out. The key is stored under an empty category.
                    return TimeSpan.Parse(_settings.GetValue("RetryOnErrorInterval", "", new TimeSpan(0, 0, 0, 20, 0).ToString(), "timespan", false));
                }
                catch (Exception)
                {
                    // Text that does not parse is replaced in memory with the default, so the next
                    // read succeeds. The file keeps the bad text until Save.
                    _settings.SetValue("RetryOnErrorInterval", new TimeSpan(0, 0, 0, 20, 0).ToString());
                    return new TimeSpan(0, 0, 0, 20, 0);
                }
            }
            set
            {
                _settings.SetValue("RetryOnErrorInterval", value.ToString());
            }
        }

        public TimeSpan CheckEventsInterval
        {
            get
            {
                try
                {
                    // Same read-and-repair pattern as RetryOnErrorInterval, with a default of 2
                    // seconds.
                    return TimeSpan.Parse(_settings.GetValue("CheckEventsInterval", "", new TimeSpan(0, 0, 0, 2, 0).ToString(), "timespan", false));
                }
                catch (Exception)
                {
                    _settings.SetValue("CheckEventsInterval", new TimeSpan(0, 0, 0, 2, 0).ToString());
                    return new TimeSpan(0, 0, 0, 2, 0);
                }
            }
            set
            {
                _settings.SetValue("CheckEventsInterval", value.ToString());
            }
        }

        public bool AutoActivateScreens
        {
            get
            {
                // There is no fallback here: stored text that bool.Parse rejects throws
                // FormatException to the caller.
                return bool.Parse(_settings.GetValue("AutoActivateScreens", "", true.ToString(), "bool", false));
            }
            set
            {
                _settings.SetValue("AutoActivateScreens", value.ToString());
            }
        }

        public virtual bool IsActive
        {
            get
            {
                // Virtual so that a plugin can force or derive its active state. The stored value
                // defaults to true, as does one that cannot be read.
                try
                {
                    return bool.Parse(_settings.GetValue("IsActive", "", true.ToString(), "bool", false));
                }
                catch (Exception)
                {
                    _settings.SetValue("IsActive", true.ToString());
                    return true;
                }
            }
            set
            {
                _settings.SetValue("IsActive", value.ToString());
            }
        }

        public TimeSpan DurationBeforeTriggerOffline
        {
            get
            {
                try
                {
                    // Default 30 seconds; the three-argument TimeSpan is hours, minutes, seconds.
                    return TimeSpan.Parse(_settings.GetValue("DurationBeforeTriggerOffline", "", new TimeSpan(0, 0, 30).ToString(), "timespan", false));
                }
                catch (Exception)
                {
                    _settings.SetValue("DurationBeforeTriggerOffline", new TimeSpan(0, 0, 30).ToString());
                    return new TimeSpan(0, 0, 30);
                }
            }
            set
            {
                _settings.SetValue("DurationBeforeTriggerOffline", value.ToString());
            }
        }

        public TimeSpan DurationBeforeStopCheckingEvents
        {
            get
            {
                try
                {
                    // Default one minute, with the same repair on bad text.
                    return TimeSpan.Parse(_settings.GetValue("DurationBeforeStopCheckingEvents", "", new TimeSpan(0, 1, 0).ToString(), "timespan", false));
                }
                catch (Exception)
                {
                    _settings.SetValue("DurationBeforeStopCheckingEvents", new TimeSpan(0, 1, 0).ToString());
                    return new TimeSpan(0, 1, 0);
                }
            }
            set
            {
                _settings.SetValue("DurationBeforeStopCheckingEvents", value.ToString());
            }
        }

        public TimeSpan WaitForReadyPlaylistTimeout
        {
            get
            {
                try
                {
                    // Default five minutes, with the same repair on bad text.
                    return TimeSpan.Parse(_settings.GetValue("WaitForReadyPlaylistTimeout", "", new TimeSpan(0, 5, 0).ToString(), "timespan", false));
                }
                catch (Exception)
                {
                    _settings.SetValue("WaitForReadyPlaylistTimeout", new TimeSpan(0, 5, 0).ToString());
                    return new TimeSpan(0, 5, 0);
                }
            }
            set
            {
                _settings.SetValue("WaitForReadyPlaylistTimeout", value.ToString());
            }
        }

        /// <summary>
        /// Callers that change values through this store still need Save to persist them.
        /// </summary>
        public BaseSettings Settings
        {
            get { return _settings; }
        }
    }
}
