/*
 * Exposes SignalR options under the "SignalR" category as typed properties. Each getter reads its
 * value from the inherited Settings store by key and category, passing a default as a string plus
 * a type name, then parses the result. Each setter writes the value back as a string under the
 * same key. BaseUrl is fixed in code and is never stored.
 */
using AldeVel.Models.Base;
using AldeVel.Models.Settings;

namespace Valvavel.Server.Configuration
{
    public class SignalRSettings : TypedSettings
    {
        public SignalRSettings()
        {
            
        }
        public string CategoryName
        {
            get { return "SignalR"; }
        }

        public int Port
        {
            get
            {
                // The default is passed as the string "80", so an unset port parses to 80; a
                // stored value that is not an integer makes int.Parse throw.
                return int.Parse(Settings.GetValue("Port", CategoryName, 80.ToString(), "int"));
            }
            set
            {
                Settings.SetValue("Port", value.ToString(), CategoryName, "int");
            }
        }

        public bool UseAzureServiceBus
        {
            get
            {
                // false.ToString() yields "False", and bool.Parse accepts it case-insensitively,
                // so an unset flag reads as false.
                return bool.Parse(Settings.GetValue("UseAzureServiceBus", CategoryName, false.ToString(), "bool"));
            }
            set
            {
                Settings.SetValue("UseAzureServiceBus", value.ToString(), CategoryName, "bool");
            }
        }

        

        public string AzureServiceBusConnecionString
        {
            get
            {
                // The key string matches the property name, spelling included; renaming either one
                // would read and write a different stored entry.
                return Settings.GetValue("AzureServiceBusConnecionString", CategoryName, "", "string");
            }
            set
            {
                Settings.SetValue("AzureServiceBusConnecionString", value.ToString(), CategoryName, "string");
            }
        }

        public bool UseRedis
        {
            get
            {
                return bool.Parse(Settings.GetValue("UseRedis", CategoryName, false.ToString(), "bool"));
            }
            set
            {
                Settings.SetValue("UseRedis", value.ToString(), CategoryName, "bool");
            }
        }

        public string RedisConnecionString
        {
            get
            {
                return Settings.GetValue("RedisConnecionString", CategoryName, "", "string");
            }
            set
            {
                Settings.SetValue("RedisConnecionString", value.ToString(), CategoryName, "string");
            }
        }

        /// <summary>
        /// There is no setter, so this path cannot be changed through the settings store.
        /// </summary>
        public string BaseUrl {
            get
            {
                return "/valvavelserver10/realtime";
            }
        }

        public bool UseSignalRConnectionForStatus
        {
            get
            {
                return bool.Parse(Settings.GetValue("UseSignalRConnectionForStatus", CategoryName, false.ToString(), "bool"));
            }
            set
            {
                Settings.SetValue("UseSignalRConnectionForStatus", value.ToString(), CategoryName, "bool");
            }
        }
    }
}
