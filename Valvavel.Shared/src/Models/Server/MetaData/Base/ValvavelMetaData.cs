using Newtonsoft.Json;
using System.Collections.Generic;

namespace Valvavel.Shared.Models.Server.MetaData.Base
{
    /// <summary>
    /// MetaData is not set by any constructor, so every member below throws until it has been
    /// assigned.
    /// </summary>
    public sealed class ValvavelMetaData
    {
        public string Data { get; set; }
        public Dictionary<string, MetaData> MetaData { get; set; }

        /// <summary>
        /// Data is not updated from MetaData; only this property reflects changes.
        /// </summary>
        public string Serialized => JsonConvert.SerializeObject(MetaData);

        /// <summary>
        /// Check whether a metadata entry exists
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool HasValue(string name)
        {
            var newValue = name;
            return MetaData.ContainsKey(newValue);
        }

        /// <summary>
        /// Get MetaData Value by name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string GetValue(string name)
        {
            // An empty default is stored when the entry is missing, so reading adds a key.
            return GetValueWithDefaultCategory(name, "");
        }

        /// <summary>
        /// Get MetaData Value by name and a default value in the case where it doesn't exist
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public string GetValue(string name, string defaultValue)
        {
            var newValue = name;
            // Reading adds the default as a side effect, as BaseValvavelSettings does.
            if (!MetaData.ContainsKey(newValue))
            {
                MetaData.Add(newValue, new Base.MetaData(name, defaultValue));
            }
            return MetaData[newValue].Value;
        }

        /// <summary>
        /// Get metadata value by name and default value, including the category part as well
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public string GetValueWithDefaultCategory(string name, string defaultValue)
        {
            // Only passes the call on; no category is applied to the key.
            return GetValue(name, defaultValue);
        }

        /// <summary>
        /// Get the full metadata setting
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Base.MetaData GetSetting(string name)
        {
            if (HasValue(name))
            {
                var newValue = name;
                return MetaData[newValue];
            }

            return null;
        }

        /// <summary>
        /// Change value on a metadata setting
        /// </summary>
        /// <param name="name"></param>
        /// <param name="newValue"></param>
        public void SetValue(string name, string newValue)
        {
            // An existing entry is changed in place, so other references to it see the new value.
            var existingSetting = GetSetting(name);
            if (existingSetting == null)
            {
                existingSetting = new Base.MetaData(name, newValue);
            }
            else
            {
                existingSetting.Value = newValue;
            }

            SetValue(existingSetting);
        }

        /// <summary>
        /// Set updated MetaData Setting
        /// </summary>
        /// <param name="metaDataEntry"></param>
        public void SetValue(Base.MetaData metaDataEntry)
        {
            // Keys carry no category, so a name is unique across the whole dictionary.
            var settingsKey = metaDataEntry.Name;
            
            if (!MetaData.ContainsKey(settingsKey))
            {
                MetaData.Add(settingsKey, metaDataEntry);
            }
            else
            {
                // We got the key, replace it with the old one
                MetaData.Remove(settingsKey);
                // Remove followed by Add has the same effect as replacing the value through the
                // indexer.
                MetaData.Add(settingsKey, metaDataEntry);
            }
        }

        /// <summary>
        /// Get a list of all settings objects for resources
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Base.MetaData> GetValues()
        {
            return MetaData.Values;
        }
    }
}
