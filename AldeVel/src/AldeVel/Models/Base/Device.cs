/*
 * Abstract Resource for devices, holding settings, a metadata store, a version and a
 * latitude/longitude pair, with typed and string accessors over the metadata. Reads go through
 * GetMetaData(string), which returns null while MetaData is unset and otherwise reads under a lock
 * on the store. Writes go through SetMetaData(string,string), which creates the store on first use
 * and then writes under that same lock.
 */
using AldeVel.Attributes;
using AldeVel.Models.Settings;
using System;
using System.ComponentModel.DataAnnotations;

namespace AldeVel.Models.Base
{
    public abstract class Device : Resource
    {
        [Updatable]
        public BaseSettings Settings { get; set; }

        [Updatable]
        public SmartMetaData MetaData { get; set; }

        public string Version { get; set; }

        public float LocationLat { get; set; }

        public float LocationLong { get; set; }

        public T GetMetaData<T>(string name)
        {
            var metadata = GetMetaData(name);

            // A null or empty value returns default(T), for example 0 or false, before any
            // parsing.
            if (String.IsNullOrEmpty(metadata))
                return default(T);

            if (typeof(T) == typeof(Int64))
            {
                // Parse throws on text that is not a number in range, so a stored value such as
                // "abc" fails here.
                return (T)(object)Int64.Parse(metadata);
            }
            else if (typeof(T) == typeof(int))
            {
                return (T)(object)Int32.Parse(metadata);
            }
            else if (typeof(T) == typeof(bool))
            {
                return (T)(object)Boolean.Parse(metadata);
            }

            // Any other T, string included, throws here once a value exists.
            throw new NotImplementedException();
        }
        public string GetMetaData(string name)
        {
            if (MetaData == null)
                return null;

            lock (MetaData)
            {
                return MetaData.GetValue(name);
            }
        }

        public void SetMetaData<T>(string name, T value)
        {
            // Stores value.ToString(), so true is saved as "True", which the bool branch of the
            // typed reader parses back.
            SetMetaData(name, value.ToString());
        }

        /// <summary>
        /// Creates the metadata on first write, under a lock on the device so that two first
        /// writes share one.
        /// </summary>
        public void SetMetaData(string name, string value)
        {
            // This lock covers only the null check and creation; the write below takes the
            // metadata lock separately.
            lock (this)
            if (MetaData == null)
            {
                MetaData = new SmartMetaData();
            }

            lock (MetaData)
            {
                MetaData.SetValue(name, value);
            }
        }
    }
}
