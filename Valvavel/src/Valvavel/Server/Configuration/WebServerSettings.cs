/*
 * Gives a typed view of web server settings in the WebServer category of a BaseSettings store,
 * each property parsing the stored string with a default. The two URL properties derive base
 * addresses from those values, either as file URLs into the Www folder or as protocol, host, port
 * and base-folder URLs. They are marked JsonIgnore, so serialising the settings leaves them out.
 */
using AldeVel.Models.Settings;
using Newtonsoft.Json;

namespace Valvavel.Server.Configuration
{
    public class WebServerSettings : TypedSettings
    {
        #region constructor

        public WebServerSettings()
        {
        }

        #endregion

        #region public properties

        public string CategoryName { get { return "WebServer"; } }

        /// <summary>
        /// Port that the webserver should run on.
        /// </summary>
        public int Port
        {
            // The stored text goes through int.Parse, so a non-numeric value throws
            // FormatException; 80 is the default passed to GetValue.
            get { return int.Parse(Settings.GetValue("Port", CategoryName, (80).ToString(), "int")); ; }
            set { Settings.SetValue("Port", value.ToString(), CategoryName, "int"); }
        }

        public string Protocol
        {
            get { return Settings.GetValue("Protocol", CategoryName, ("http").ToString()); }
            set { Settings.SetValue("Protocol", value.ToString(), CategoryName, "string"); }
        }

        /// <summary>
        /// Base folder for playlists, www and upload
        /// </summary>
        public string BaseFolder
        {
            get { return Settings.GetValue("BaseFolder", CategoryName, ("Server").ToString()); }
            set { Settings.SetValue("BaseFolder", value.ToString(), CategoryName, "string"); }
        }

        /// <summary>
        /// Host name to use for local webserver when sending things to the players
        /// </summary>
        public string LocalHostName
        {
            get { return Settings.GetValue("LocalHostName", CategoryName, ("localhost").ToString()); }
            set { Settings.SetValue("LocalHostName", value.ToString(), CategoryName, "string"); }
        }

        public bool TempLocalUrls
        {
            get { return bool.Parse(Settings.GetValue("TempLocalUrls", CategoryName, (false).ToString(), "bool")); ; }
            set { Settings.SetValue("TempLocalUrls", value.ToString(), CategoryName, "bool"); }
        }

        [JsonIgnore]
        public string LocalWwwTemplatesUrl
        {
            get
            {
                if (TempLocalUrls)
                {
                    return "file:///" + ServerConfiguration.Instance.StorageSettings.GetFolder(FOLDERS.Www).FullName.Replace(@"\", "/") + @"/templates/";
                }

                return Protocol + "://" + LocalHostName + ":" + Port + "/" + BaseFolder + "/templates/";
            }
        }

        [JsonIgnore]
        public string LocalWwwUrl
        {
            get 
            {
                if (TempLocalUrls)
                {
                    return "file:///" + ServerConfiguration.Instance.StorageSettings.GetFolder(FOLDERS.Www).FullName.Replace(@"\", "/") + @"/";
                }
                return Protocol + "://" + LocalHostName + ":" + Port + "/" + BaseFolder + "/"; 
            }
        }
        
        #endregion
    }
}
