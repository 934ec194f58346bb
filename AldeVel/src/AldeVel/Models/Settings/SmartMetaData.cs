/*
 * A named key/value store of string entries that persists as a JSON string. The raw JSON in _data
 * is parsed into the _metaData dictionary only when Entries is first read. Every write sets a
 * dirty flag, so the next read of Data re-serializes the dictionary. Reading through GetValue also
 * inserts missing keys with their default, so reads can change what is saved. ToFile writes the
 * current JSON out as UTF-8.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;
using AldeVel.Models.Base;

namespace AldeVel.Models.Settings
{
    public class SmartMetaData : Entity
    {
        /// <summary>
        /// Holds the JSON last assigned to Data or produced by it.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        private string _data = null;

        /// <summary>
        /// Stays null until Entries is first read.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        private Dictionary<string, MetaDataEntry> _metaData = null;

        [IgnoreDataMember]
        [JsonIgnore]
        protected Dictionary<string, MetaDataEntry> Entries
        {
            get
            {
                if (_metaData == null)
                {
                    // The text "null" is treated as empty because serializing a dictionary that
                    // was never loaded produces exactly that string.
                    if (!String.IsNullOrEmpty(_data) && _data != "null")
                    {
                        try
                        {
                            _metaData = JsonConvert.DeserializeObject<Dictionary<string, MetaDataEntry>>(_data);
                        }
                        catch (Exception)
                        {
                            // Malformed JSON yields an empty dictionary. The original text stays
                            // in _data until a later dirty read of Data overwrites it.
                            _metaData = new Dictionary<string, MetaDataEntry>();
                        }
                    }
                    else
                    {
                        _metaData = new Dictionary<string, MetaDataEntry>();
                    }
                }
                return _metaData;
            }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        private bool _dirty = false;

        public string Data
        {
            get
            {
                // When _data is null and Entries was never read, _metaData is still null, so this
                // stores the string "null".
                if (_dirty || _data == null)
                {
                    try
                    {
                        _data = JsonConvert.SerializeObject(_metaData);
                    }
                    catch (Exception)
                    {
                    }
                }
                return _data;
            } 
            // Assigning here does not reset _metaData. If Entries was already loaded, later reads
            // still see the old dictionary, and a dirty read of Data replaces the new JSON with
            // it.
            set { _data = value;  }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public SmartMetaData()
        {
        }

        /// <summary>
        /// Constructor taking the json string.
        /// </summary>
        /// <param name="json"></param>
        public SmartMetaData(string json)
        {
            Data = json;
        }

        /// <summary>
        /// Converts the NamedValue as a json string.
        /// </summary>
        /// <returns>string</returns>
        public string ToJsonString()
        {
            return Data;
        }

        #region HasValue     
        /// <summary>
        /// The first call triggers the lazy parse through Entries.
        /// </summary>
        public bool HasValue(string name)
        {
            var key = name;
            return Entries.ContainsKey(key);
        }
        #endregion
                
        /// <summary>
        /// Returns a defualt value of "" if the value does not exist
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string GetValue(string name)
        {
            // This overload uses "" as the default, so a missing key is stored as an empty value.
            return GetValueWithDefaultCategory(name, "");
        }

        public string GetValueWithDefaultCategory(string name, string defaultValue)
        {
            return GetValue(name, defaultValue);
        }

        /// <summary>
        /// A missing key is added with the default and the store is marked dirty. For example,
        /// GetValue("Width", "1280") on an empty store adds Width=1280, which then appears in Data.
        /// </summary>
        public string GetValue(string name, string defaultValue)
        {
            var key = name;
            if (!Entries.ContainsKey(key))
            {
                _dirty = true;
                Entries.Add(key, new MetaDataEntry(name, defaultValue));
            }
            return Entries[key].Value;
        }

        /// <summary>
        /// Returns the setting or null if the setting does not exist
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public MetaDataEntry GetSetting(string name)
        {
            // Unlike GetValue, this returns null for a missing key and does not insert anything.
            return (HasValue(name)) ? Entries[name] : null;
        }

        /// <summary>
        /// An existing entry is updated in place and then put back through SetValue(entry), so the
        /// dictionary always ends up keyed by the entry's Name.
        /// </summary>
        public void SetValue(string name, string newValue)
        {
            var setting = GetSetting(name);

            if (setting == null)
            {
                setting = new MetaDataEntry(name, newValue);
            }
            else
            {
                setting.Value = newValue;
            }

            SetValue(setting);
            _dirty = true;
        }

        public void SetValue(MetaDataEntry metaDataEntry)
        {
            // Entries are keyed by their Name. An entry with an existing name replaces the old
            // one.
            var name = metaDataEntry.Name;
            if (!Entries.ContainsKey(name))
            {
                Entries.Add(name, metaDataEntry);
            }
            else
            {
                Entries.Remove(name);
                Entries.Add(name, metaDataEntry);
            }
            _dirty = true;
        }

        /// <summary>
        /// The key is always removed first and then re-added only when the value differs from the
        /// default, using an ordinal string comparison. Setting a value equal to its default
        /// therefore deletes the key.
        /// </summary>
        public void SetValueIfNotDefault(string name, string newValue, string defaultValue)
        {
            if (Entries.ContainsKey(name))
            {
                Entries.Remove(name);
            }

            if (newValue != defaultValue)
            {
                Entries.Add(name, new MetaDataEntry(name, newValue));
            }

            _dirty = true;
        }

        /// <summary>
        /// Reads every public property of the runtime type and discards the value, ignoring any
        /// exception a getter throws. Any getter that reads through GetValue(name, default) stores
        /// its default as a side effect.
        /// </summary>
        public void SetAllDefault(Type type)
        {
            var properties = GetType().GetProperties();
            foreach (var property in properties)
            {
                try
                {
                    var result = property.GetValue(this, null);
                }
                catch
                {
                }
            }
        }

        public void FromFile(FileInfo file)
        {
            var json = File.ReadAllText(file.FullName);
        }

        public void ToFile(FileInfo file)
        {
            var json = ToJsonString();

            // Encoding.UTF8 makes File.WriteAllText write a byte-order mark before the JSON.
            File.WriteAllText(file.FullName, json, Encoding.UTF8);
        }

        public IEnumerable<string> GetKeys()
        {
            // Returns the live key collection, so changing the store while enumerating it throws.
            return Entries.Keys;
        }

        public IEnumerable<MetaDataEntry> GetValues()
        {
            return Entries.Values;
        }
    }

    /// <summary>
    /// A name/value pair. SetValue(entry) uses the Name as the dictionary key.
    /// </summary>
    public class MetaDataEntry
    {
        public MetaDataEntry()
        {
            
        }

        public MetaDataEntry(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        public string Value { get; set; }
    }
}
