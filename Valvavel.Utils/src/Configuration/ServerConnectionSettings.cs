/*
 * Exposes server connection values as typed properties kept in the inherited Settings store under
 * one category. Each getter passes a key, the category, a default and a type name, and each setter
 * writes the value back as a string.
 */
using Newtonsoft.Json;
using AldeVel.Models.Settings;

namespace Valvavel.Utils.Configuration
{
    public class ServerConnectionSettings: TypedSettings
    {
        public ServerConnectionSettings() : base()
        {
        }

        /// <summary>
        /// Every property below reads and writes under this category, so changing it moves all of
        /// them to a different group at once.
        /// </summary>
        public string CategoryName => "ServerConnection";

        public string Host
        {
            get { return Settings.GetValue("Host", CategoryName, "eu.displayhub.example", "string", false); }
            set { Settings.SetValue("Host", value.ToString(), CategoryName, "string"); }
        }

        public string Protocol
        {
            get { return Settings.GetValue("Protocol", CategoryName, "http", "string", false); }
            set { Settings.SetValue("Protocol", value.ToString(), CategoryName, "string"); }
        }


        public int Port
        {
            // Port is kept as text and parsed on each read, with 80 as the default; a stored value
            // that is not numeric makes int.Parse throw FormatException.
            get { return int.Parse(Settings.GetValue("Port", CategoryName, 80.ToString(), "int", false)); }
            set { Settings.SetValue("Port", value.ToString(), CategoryName, "int"); }
        }


        public string UserName
        {
            get { return Settings.GetValue("UserName", CategoryName, "", "string", false); }
            set { Settings.SetValue("UserName", value.ToString(), CategoryName, "string"); }
        }

        public string Password
        {
            get { return Settings.GetValue("Password", CategoryName, "", "string", false); }
            set { Settings.SetValue("Password", value.ToString(), CategoryName, "password"); }
        }

        public string ServiceAccounts
        {
            get { return Settings.GetValue("ServiceAccounts", CategoryName, "", "string", false); }
            set { Settings.SetValue("ServiceAccounts", value.ToString(), CategoryName, "string"); }
        }


    }
}
