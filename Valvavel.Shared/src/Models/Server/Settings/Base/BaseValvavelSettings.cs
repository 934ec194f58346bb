using Newtonsoft.Json;
using Valvavel.Shared.Models.Settings;
using System.Collections.Generic;

namespace Valvavel.Shared.Models.Server.Settings.Base
{
    /// <summary>
    /// Collection of settings for resources and systems
    /// </summary>
    public sealed class BaseValvavelSettings
    {
        /// <summary>
        /// Holds the incoming setting string from constructor for RestClient
        /// RestClient targets .NET standard, which doesn't have JsonConvert.PopulateObject
        /// This lets us re-set the value settings after the base has been initialized
        /// </summary>
        private readonly string _settingsJson;

        /// <summary>
        /// Keys are the bare name when category is null or empty, otherwise "category#name"; for
        /// example category "Display" and name "Rotate" give the key "Display#Rotate".
        /// </summary>
        internal Dictionary<string, SmartSetting> Settings { get; private set; }

        /// <summary>
        /// Serializes the whole dictionary, keys included, so the output can be read back by the
        /// constructor.
        /// </summary>
        public string SerializedSettings
        {
            get
            {
                return JsonConvert.SerializeObject(this.Settings);
            }
        }

        /// <summary>
        /// Initialize settings object, pass in string
        /// </summary>
        /// <param name="settingsJson">This is the data from the API expansion
        /// called "settings" such as groups=settings
        /// Block this expansion :)
        /// </param>
        public BaseValvavelSettings(string settingsJson = null)
        {
            // Kept so InitializeDictionary can rebuild the dictionary from the original input.
            _settingsJson = settingsJson;
            // Settings is never null after this call, which the other members depend on.
            InitializeDictionary();
        }

        /// <summary>
        /// Initializes the base Settings dictionary based on the original incoming main JSON data
        /// </summary>
        internal void InitializeDictionary()
        {
            // This should initialize the base dictionary from _settingsJson
            // because this object is the one who is actually holding this type of data
            // and nested will devrive from here afterwards and nest into the data
            // i tried to serialize and deserialize using JsonConvert.PopulateObject
            // while having a base constructor, but no luck
            if (string.IsNullOrWhiteSpace(_settingsJson) || _settingsJson == "null")
            {
                // Null, whitespace or the literal JSON "null" all give an empty, writable
                // dictionary.
                Settings = new Dictionary<string, SmartSetting>();
                return;
            }
            try
            {
                // JSON that is well formed but holds something other than an object of settings
                // throws JsonSerializationException and falls back to an empty dictionary.
                // Malformed text throws JsonReaderException, which is not caught here and reaches
                // the caller.
                Settings = JsonConvert.DeserializeObject<Dictionary<string, SmartSetting>>(_settingsJson);
            }
            catch (JsonSerializationException)
            {
                // we can only have settings in this format
                // JSON Error
                Settings = new Dictionary<string, SmartSetting>();
            }
        }

        /// <summary>
        /// Get a list of all settings objects for resources
        /// </summary>
        /// <returns></returns>
        public IEnumerable<SmartSetting> GetValues()
        {
            // Returns a live view over the dictionary, so adding or removing settings while
            // enumerating it throws.
            return this.Settings.Values;
        }

        /// <summary>
        /// Set a value to a setting
        /// </summary>
        /// <param name="name"></param>
        /// <param name="newValue"></param>
        /// <param name="category"></param>
        /// <param name="forceSetting"></param>
        /// <param name="lockSetting"></param>
        public void SetValue(string name, string newValue, string category, bool forceSetting, bool lockSetting)
        {
            // Passing null as type keeps the stored type of an existing setting.
            SetValue(name, newValue, category, null, forceSetting, lockSetting);
        }

        /// <summary>
        /// Set a value to a setting
        /// </summary>
        /// <param name="name"></param>
        /// <param name="newValue"></param>
        /// <param name="category"></param>
        public void SetValue(string name, string newValue, string category)
        {
            // Neither the force nor the lock flag is touched here.
            SetValue(name, newValue, category, null);
        }

        /// <summary>
        /// Set a value on a setting
        /// </summary>
        /// <param name="name"></param>
        /// <param name="newValue"></param>
        /// <param name="category"></param>
        /// <param name="type">Type if setting does not exist, used to typecheck existing setting on change</param>
        /// <param name="forceSetting"></param>
        /// <param name="lockSetting"></param>
        public void SetValue(string name, string newValue, string category, string type, bool? forceSetting = null, bool? lockSetting = null)
        {

            // An existing entry is changed in place, so other references to that SmartSetting see
            // the new value.
            var existingSetting = GetSetting(name, category);
            if (existingSetting == null)
            {
                // A new setting always starts as "string"; the type argument below can then
                // overwrite it.
                existingSetting = new SmartSetting(name: name, value: newValue, category: category, type: ValvavelConstants.Settings.Types.String, isInherited: false, isLocked: false);
            }
            else
            {
                existingSetting.Value = newValue;
            }

            // A null type leaves the current type as it is.
            if (type != null)
            {
                existingSetting.Type = type;
            }

            // Null flags leave the current IsForce and IsLocked values unchanged.
            if (forceSetting.HasValue)
            {
                existingSetting.IsForce = forceSetting.Value;
            }

            if (lockSetting.HasValue)
            {
                existingSetting.IsLocked = lockSetting.Value;
            }

            // Stores the setting under the key built from its own name and category.
            SetValue(existingSetting);
        }

        /// <summary>
        /// Set a value on a setting
        /// </summary>
        /// <param name="smartSettings"></param>
        public void SetValue(SmartSetting smartSettings)
        {
            // Uses the same key rule as every lookup, so a setting is found again only under the
            // name and category it was stored with.
            var smartSettingsKey = smartSettings.Name;
            if (!string.IsNullOrEmpty(smartSettings.Category))
            {
                smartSettingsKey = smartSettings.Category + "#" + smartSettings.Name;
            }

            // A null Name with no category makes the key null, and the dictionary then throws
            // ArgumentNullException.
            if (!Settings.ContainsKey(smartSettingsKey))
            {
                Settings.Add(smartSettingsKey, smartSettings);
            }
            else
            {
                // We got the key, replace it with the old one
                Settings.Remove(smartSettingsKey);
                // Remove followed by Add has the same effect as replacing the value through the
                // indexer.
                Settings.Add(smartSettingsKey, smartSettings);
            }
        }

        /// <summary>
        /// Remove a setting from the settings
        /// </summary>
        /// <param name="name"></param>
        /// <param name="category"></param>
        public void RemoveSetting(string name, string category)
        {
            // A null name does nothing here, although SetValue with the same input would throw.
            if (name == null)
            {
                return;
            }

            var lookUpKey = name;
            // An empty category is treated the same as a missing one.
            if (!string.IsNullOrEmpty(category))
            {
                lookUpKey = category + "#" + name;
            }

            if (Settings.ContainsKey(lookUpKey))
            {
                Settings.Remove(lookUpKey);
            }
        }

        /// <summary>
        /// Get a setting by only name and no specific category
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string GetValue(string name)
        {
            // An empty category means the key is the bare name, the form the typed media settings
            // use.
            return GetValue(name, string.Empty);
        }

        /// <summary>
        /// Get a setting based on name and category
        /// </summary>
        /// <param name="name"></param>
        /// <param name="category"></param>
        /// <returns></returns>
        public string GetValue(string name, string category)
        {
            // In case we don't have the setting, attempt to create a blank one
            return GetValue(name, category, "");
        }

        /// <summary>
        /// Get a setting, or with a default value if not existing
        /// </summary>
        /// <param name="name"></param>
        /// <param name="category"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public string GetValue(string name, string category, string defaultValue)
        {
            // A setting that is missing is added with the type "string".
            return GetValue(name, category, defaultValue, ValvavelConstants.Settings.Types.String);
        }

        /// <summary>
        /// Get a setting, or with a default value if not existing
        /// </summary>
        /// <param name="name"></param>
        /// <param name="category"></param>
        /// <param name="defaultValue"></param>
        /// <param name="type"></param>
        /// <param name="skipAdding">If setting is not existing, do not add it to settings. should only get settings here/param>
        /// <returns></returns>
        public string GetValue(string name, string category, string defaultValue, string type, bool skipAdding = false)
        {
            // A null name with no category makes a null key, which throws in ContainsKey.
            var lookUpKey = name;
            if (!string.IsNullOrEmpty(category))
            {
                lookUpKey = category + "#" + name;
            }

            // This getter adds the default as a side effect, so reading a setting adds it to
            // SerializedSettings unless skipAdding is true.
            if (!Settings.ContainsKey(lookUpKey) && !skipAdding)
            {
                Settings.Add(lookUpKey, new SmartSetting(name, defaultValue, category, type, false, false));
            }

            if (Settings.ContainsKey(lookUpKey))
            {
                // Returns the stored value even when it differs from defaultValue, and may return
                // null if the stored value is null.
                return Settings[lookUpKey].Value;
            }

            // Reached only when skipAdding is true and the setting is missing.
            return defaultValue;
        }

        /// <summary>
        /// Get a setting value, with casted resultset
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <param name="category"></param>
        /// <returns></returns>
        public T GetValue<T>(string name, string category)
        {
            // Reading through this method also adds an empty setting when it is missing.
            var val = GetValue(name, category);
            if (typeof(T) == typeof(bool))
            {
                if (string.IsNullOrEmpty(val))
                {
                    return default(T);
                }

                // The comparison ignores case, and any text other than "true" gives false, for
                // example "True" gives true and "1" gives false.
                return (T)(object)(val.ToLower() == "true");
            }

            // Only bool is handled; any other T throws.
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Check if the setting exists already
        /// </summary>
        /// <param name="name"></param>
        /// <param name="category"></param>
        /// <returns></returns>
        public bool HasSetting(string name, string category)
        {
            // Uses the same key rule as SetValue and GetValue but, unlike GetValue, never adds an
            // entry.
            var lookUpKey = name;
            if (!string.IsNullOrEmpty(category))
            {
                lookUpKey = category + "#" + name;
            }

            return Settings.ContainsKey(lookUpKey);
        }

        /// <summary>
        /// Get a single setting object
        /// </summary>
        /// <param name="name"></param>
        /// <param name="category"></param>
        /// <returns></returns>
        public SmartSetting GetSetting(string name, string category)
        {
            // HasValue returns false for a null name, so this gives null where a direct lookup
            // would throw.
            if (HasValue(name, category))
            {
                var lookUpKey = name;
                if (!string.IsNullOrEmpty(category))
                {
                    lookUpKey = category + "#" + name;
                }
                // The stored instance is returned, not a copy, so changes to it change the
                // collection.
                return Settings[lookUpKey];
            }

            return null;
        }

        /// <summary>
        /// See if the value exists
        /// </summary>
        /// <param name="name"></param>
        /// <param name="category"></param>
        /// <returns></returns>
        public bool HasValue(string name, string category)
        {
            var lookUpKey = name;
            // The null check runs before the key is built, so a null name gives false rather than
            // an exception.
            if (name == null)
            {
                return false;
            }

            if (!string.IsNullOrEmpty(category))
            {
                lookUpKey = category + "#" + name;
            }

            return Settings.ContainsKey(lookUpKey);
        }
    }
}
