/*
 * Stores a configuration object as indented JSON in a file next to the assembly that holds this
 * code, with one file per type T. Load reads and deserializes that file, while Save and ToJson
 * serialize the current instance. All three share serializer settings that are built lazily. The
 * folder path and the settings are static, so each closed generic type caches its own copy after
 * the first call.
 */
using Valvavel.Utils.Tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Configuration;
using System.Reflection;
using System.Text;
using Valvavel.Utils.Json;
using System.IO;
using AldeVel.Models.Settings;

namespace Valvavel.Utils.Configuration
{
    public class BaseConfiguration<T>
    {
        private static JsonSerializerSettings _settings;
        private static string _configFolder;

        public BaseConfiguration()
        {
        }

        private static string GetFolder()
        {
			if (String.IsNullOrEmpty(_configFolder))
			{
				// On first use this resolves the folder of the assembly containing this code and
				// adds the config subfolder to it; if that subfolder does not exist, it is created
				// and passed to Files.AllowAllUsersAccess.
				_configFolder = Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath), Constants.CONFIG_FOLDER);
				DirectoryInfo dir = new DirectoryInfo(_configFolder);
				if (!dir.Exists)
				{
					dir.Create();
					Files.AllowAllUsersAccess(dir);
				}
			}

			return _configFolder;
        }

		private static JsonSerializerSettings Settings
        {
            get
            {
                if (_settings == null)
                {
                    _settings = new JsonSerializerSettings()
                    {
                        DateFormatHandling = DateFormatHandling.IsoDateFormat,
                        DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                    };
                    _settings.Converters.Add(new TimespanConverter());
                    _settings.Converters.Add(new StringEnumConverter());
                }

                return _settings;
            }
        }

        private static string GetFilePath<TOther>()
        {
            return Path.Combine(GetFolder(), BaseConfiguration<T>.Name);
        }

        public static string Name
        {
            get
            {
                // Example: a class Foo marked [ConfigName("Bar")] maps to Bar.config, and without
                // the attribute it maps to Foo.config; only the first ConfigName found is used.
                Attribute[] attributes = Attribute.GetCustomAttributes(typeof(T));
                string configName = typeof(T).Name;

                foreach (Attribute attribute in attributes)
                {
                    if (attribute is ConfigName named)
                    {
                        configName = named.GetName();
                        break;
                    }
                }

                return configName + ".config";
            }
        }

        public virtual void Save()
        {
            // Serializes the runtime instance, so properties declared on derived classes are
            // written too, and any existing file is overwritten.
            File.WriteAllText(GetFilePath<T>(), JsonConvert.SerializeObject(this, Formatting.Indented, Settings), System.Text.Encoding.UTF8);
        }

        public static T Load()
        {
            string filePath = GetFilePath<T>();
            if(File.Exists(filePath))
            {
				return JsonConvert.DeserializeObject<T>(File.ReadAllText(filePath, System.Text.Encoding.UTF8), Settings);
			}

			// A missing file yields default(T), which is null for class types, so callers must
			// handle that result.
			return default(T);
        }

		public string ToJson()
		{
			return JsonConvert.SerializeObject(this, Formatting.Indented, Settings);
		}
	}
}
