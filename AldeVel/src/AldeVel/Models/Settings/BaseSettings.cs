using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace AldeVel.Models.Settings
{
    /// <summary>
    /// The settings store that every TypedSettings lays a typed view over. Settings are kept under
    /// "Category#Name" (the bare name when there is no category); reading a missing setting stores
    /// its default. Data is the store as JSON, the form it takes in files and on the wire.
    /// </summary>
    public class BaseSettings
    {
        private Dictionary<string, SmartSettings> _settings = new Dictionary<string, SmartSettings>();

        /// <summary>
        /// Text that could not be read as settings; Data hands it back so callers can tell a
        /// broken store from an empty one.
        /// </summary>
        private string _unreadable;

        public BaseSettings()
        {
        }

        public BaseSettings(string json)
        {
            Data = json;
        }

        public string Data
        {
            get
            {
                return _unreadable ?? (_settings.Count == 0 ? null : JsonConvert.SerializeObject(_settings));
            }
            set
            {
                _unreadable = null;
                _settings = new Dictionary<string, SmartSettings>();
                if (String.IsNullOrWhiteSpace(value) || value == "null")
                {
                    return;
                }
                try
                {
                    _settings = JsonConvert.DeserializeObject<Dictionary<string, SmartSettings>>(value) ?? _settings;
                }
                catch (JsonException)
                {
                    _unreadable = value;
                }
            }
        }

        private static string Key(string name, string category)
        {
            return String.IsNullOrEmpty(category) ? name : category + "#" + name;
        }

        public string GetValue(string name)
        {
            return GetValue(name, String.Empty);
        }

        public string GetValue(string name, string category)
        {
            return GetValue(name, category, "");
        }

        public string GetValue(string name, string category, string defaultValue)
        {
            return GetValue(name, category, defaultValue, "string");
        }

        /// <summary>
        /// A missing setting is stored with the default and the type given, unless skipAdding.
        /// </summary>
        public string GetValue(string name, string category, string defaultValue, string type, bool skipAdding = false)
        {
            var key = Key(name, category);
            if (!_settings.ContainsKey(key))
            {
                if (skipAdding)
                {
                    return defaultValue;
                }
                _settings.Add(key, new SmartSettings(name, defaultValue, category, type, false, false));
            }
            return _settings[key].Value;
        }

        public void SetValue(string name, string newValue)
        {
            SetValue(name, newValue, String.Empty);
        }

        public void SetValue(string name, string newValue, string category)
        {
            SetValue(name, newValue, category, null);
        }

        /// <summary>
        /// Changes an existing setting in place; a null type or flag keeps what the setting has.
        /// </summary>
        public void SetValue(string name, string newValue, string category, string type, bool? forceSetting = null, bool? lockSetting = null)
        {
            SmartSettings setting;
            if (!_settings.TryGetValue(Key(name, category), out setting))
            {
                setting = new SmartSettings(name, newValue, category, "string", false, false);
            }
            setting.Value = newValue;
            if (type != null)
            {
                setting.Type = type;
            }
            if (forceSetting.HasValue)
            {
                setting.IsForce = forceSetting.Value;
            }
            if (lockSetting.HasValue)
            {
                setting.IsLocked = lockSetting.Value;
            }
            SetValue(setting);
        }

        public void SetValue(SmartSettings setting)
        {
            _settings[Key(setting.Name, setting.Category)] = setting;
        }

        public bool HasValue(string name, string category)
        {
            return name != null && _settings.ContainsKey(Key(name, category));
        }

        public void RemoveSetting(string name, string category)
        {
            if (name != null)
            {
                _settings.Remove(Key(name, category));
            }
        }

        public IEnumerable<string> GetKeys()
        {
            return _settings.Keys;
        }

        public IEnumerable<SmartSettings> GetValues()
        {
            return _settings.Values;
        }

        /// <summary>
        /// Reads every public property of the typed view, so that each getter stores its default.
        /// </summary>
        public void SetAllDefault(object typedSettings)
        {
            foreach (var property in typedSettings.GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                try
                {
                    property.GetValue(typedSettings, null);
                }
                catch
                {
                }
            }
        }

        public T To<T>() where T : TypedSettings, new()
        {
            return new T { Settings = this };
        }

        public void FromFile(FileInfo file)
        {
            Data = File.ReadAllText(file.FullName);
        }

        public void ToFile(FileInfo file)
        {
            File.WriteAllText(file.FullName, ToJsonString(), Encoding.UTF8);
        }

        public string ToJsonString()
        {
            return _unreadable ?? JsonConvert.SerializeObject(_settings, Formatting.Indented);
        }
    }
}
