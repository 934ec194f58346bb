/*
 * Exposes the "Service" category of the shared settings as typed properties. Each getter reads its
 * stored string and parses it, using a coded default when the key is absent. Each setter writes
 * the value back as a string with a type tag. TimeSpan getters fall back to their default when
 * parsing fails, whereas the int and bool getters throw on invalid text. The proxy properties
 * rebuild the process-wide WebRequest.DefaultWebProxy through SetupDefaultProxy as soon as any of
 * them is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using AldeVel.Models.Settings;
using System.ServiceModel;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;

namespace SolreVan.Configuration
{
    public class ServerSettings : TypedSettings
    {
        /// <summary>
        /// This field only mirrors the last HostName read or write; the getter reloads it from
        /// Settings on every call.
        /// </summary>
        private string _hostName = null;


        public ServerSettings()
        {
        }

        /// <summary>
        /// Every key in this class is stored under this category name.
        /// </summary>
        public string CategoryName
        {
            get
            {
                return "Service";
            }
        }

        /// <summary>
        /// Server ip address
        /// </summary>
        [JsonIgnore]
        public IPAddress IPAddress
        {
            get
            {
                // This is computed again on each read and is never stored; JsonIgnore keeps it out
                // of JSON output.
                return Valvavel.Utils.Tools.IPUtils.GetMyIp();
            }
        }

        [Obsolete("Used to init password which is only used in SiteTest_TestDefaultImportSystemAccount Unit Test")]
        public string SystemAccountPassword
        {
            get
            {
                // The default is a new GUID created on every read while no value is stored.
                return Settings.GetValue("SystemAccountPassword", CategoryName, Guid.NewGuid().ToString());
            }
        }

        /// <summary>
        /// Config alias to server ip or domain name
        /// </summary>
        public string HostName
        {
            // The value is both cached and stored; a null value throws at ToString.
            set
            {
                _hostName = value;
                this.Settings.SetValue("HostName", value.ToString(), CategoryName, "string");
            }
            get
            {
                // An empty or missing stored value triggers the fallbacks below.
                _hostName = this.Settings.GetValue("HostName", CategoryName, "");

                if (string.IsNullOrEmpty(_hostName))
                {
                    // Outside a WCF call there is no OperationContext, so the local address is
                    // used instead; inside a call the host the client addressed is returned for
                    // that call only.
                    if (OperationContext.Current != null)
                    {
                        return OperationContext.Current.IncomingMessageHeaders.To.Host;
                    }
                    else
                    {
                        _hostName = IPAddress.ToString();
                    }
                    // The local address is written back, so it stays HostName for all later reads
                    // until it is set explicitly.
                    Settings.SetValue("HostName", _hostName.ToString(), CategoryName, "string");
                }
                return _hostName;
            }
        }

        /// <summary>
        /// The value comes from the executing assembly's version, so it can't be configured, and
        /// JsonIgnore keeps it out of JSON output.
        /// </summary>
        [JsonIgnore]
        public string Version
        {
            get
            {
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public TimeSpan ServiceRestartWaitTime
        {
            get
            {
                TimeSpan time;

                try
                {
                    // The default is 10 seconds; text that doesn't parse yields 10 seconds without
                    // changing the stored value.
                    time = TimeSpan.Parse(this.Settings.GetValue("ServiceRestartWaitTime", CategoryName, new TimeSpan(0, 0, 10).ToString(), "timespan"));
                }
                catch
                {
                    time = new TimeSpan(0, 0, 10);
                }

                return time;
            }
            set
            {
                this.Settings.SetValue("ServiceRestartWaitTime", value.ToString(), CategoryName, "timespan");
            }
        }

        public string Identifier
        {
            get
            {
                // While no value is stored, each read passes a fresh default such as "<guid>_SY",
                // so the default differs from read to read.
                return Settings.GetValue("Identifier", CategoryName, Guid.NewGuid().ToString() + "_SY");
            }
            set
            {
                this.Settings.SetValue("Identifier", value.ToString(), CategoryName, "string");
            }
        }

        public TimeSpan ServerCheckInterval
        {
            get
            {
                TimeSpan time;

                try
                {
                    // The default is 1 second; unparsable text also gives 1 second.
                    time = TimeSpan.Parse(this.Settings.GetValue("ServerCheckInterval", CategoryName, new TimeSpan(0, 0, 0, 1).ToString(), "timespan"));
                }
                catch
                {
                    time = new TimeSpan(0, 0, 0, 1);
                }

                return time;
            }
            set
            {
                this.Settings.SetValue("ServerCheckInterval", value.ToString(), CategoryName, "timespan");
            }
        }

        public TimeSpan ServerRetryInterval
        {
            get
            {
                TimeSpan time;

                try
                {
                    // The default is 30 seconds; unparsable text also gives 30 seconds.
                    time = TimeSpan.Parse(this.Settings.GetValue("ServerRetryInterval", CategoryName, new TimeSpan(0, 0, 0, 30).ToString(), "timespan"));
                }
                catch
                {
                    time = new TimeSpan(0, 0, 0, 30);
                }

                return time;
            }
            set
            {
                this.Settings.SetValue("ServerRetryInterval", value.ToString(), CategoryName, "timespan");
            }
        }

        public TimeSpan DelayBeforeServerIsOffline
        {
            get
            {
                TimeSpan time;

                try
                {
                    // The default is 20 seconds; unparsable text also gives 20 seconds.
                    time = TimeSpan.Parse(this.Settings.GetValue("DelayBeforeServerIsOffline", CategoryName, new TimeSpan(0, 0, 0, 20).ToString(), "timespan"));
                }
                catch
                {
                    time = new TimeSpan(0, 0, 0, 20);
                }

                return time;
            }
            set
            {
                this.Settings.SetValue("DelayBeforeServerIsOffline", value.ToString(), CategoryName, "timespan");
            }
        }

        public string PublisherApplication
        {
            get
            {
                return Settings.GetValue("PublisherApplication", CategoryName, (":4200/".ToString()));
            }
            set
            {
                this.Settings.SetValue("PublisherApplication", value.ToString(), CategoryName, "string");
            }
        }

        public string PlayerServicePath
        {
            set
            {
                this.Settings.SetValue("PlayerServicePath", value.ToString(), CategoryName, "string");
            }
            get
            {
                return Settings.GetValue("PlayerServicePath", CategoryName, ("go/".ToString()));
            }
        }

        public int PlayerServicePort
        {
            set
            {
                this.Settings.SetValue("PlayerServicePort", value.ToString(), CategoryName, "int");
            }
            get
            {
                // The default is 80; int.Parse throws FormatException if the stored text is not a
                // whole number.
                return int.Parse(Settings.GetValue("PlayerServicePort", CategoryName, (80.ToString()), "int"));
            }
        }

        public int PlayerServiceHttpsPort
        {
            set
            {
                this.Settings.SetValue("PlayerServiceHttpsPort", value.ToString(), CategoryName, "int");
            }
            get
            {
                // The default is 443; like the HTTP port, invalid stored text throws.
                return int.Parse(Settings.GetValue("PlayerServiceHttpsPort", CategoryName, (443.ToString()), "int"));
            }
        }

        public bool EnableHttp
        {
            set
            {
                this.Settings.SetValue("EnableHttp", value.ToString(), CategoryName, "bool");
            }
            get
            {
                // bool.Parse accepts only "True" or "False", ignoring case and surrounding spaces;
                // any other stored text throws.
                return bool.Parse(Settings.GetValue("EnableHttp", CategoryName, true.ToString(), "bool"));
            }
        }

        /// <summary>
        /// Path to the Https certificate
        /// </summary>
        public string CertificatePath
        {
            get
            {
                return Settings.GetValue("CertificatePath", CategoryName, string.Empty);
            }
            set
            {
                this.Settings.SetValue("CertificatePath", value.ToString(), CategoryName, "string");
            }
        }

        public string CertificatePassword
        {
            get
            {
                return Settings.GetValue("CertificatePassword", CategoryName, string.Empty);
            }
            set
            {
                this.Settings.SetValue("CertificatePassword", value.ToString(), CategoryName, "password");
            }
        }

        /// <summary>
        /// The certificate used to provision device on first start.
        /// </summary>
        public string AuthCertificatePath
        {
            get
            {
                // A relative file name is the default; how it is resolved to a full path is left
                // to the caller.
                var defaultPath = "server-auth-cert.pfx";
                return Settings.GetValue("AuthCertificatePath", CategoryName, defaultPath);
            }
            set
            {
                this.Settings.SetValue("AuthCertificatePath", value.ToString(), CategoryName, "string");
            }
        }

        public string AuthCertificatePassword
        {
            get
            {
                return Settings.GetValue("AuthCertificatePassword", CategoryName, string.Empty);
            }
            set
            {
                this.Settings.SetValue("AuthCertificatePassword", value.ToString(), CategoryName, "password");
            }
        }

        public bool EnableAutomationScripts
        {
            set
            {
                this.Settings.SetValue("EnableAutomationScripts", value.ToString(), CategoryName, "bool");
            }
            get
            {
                return bool.Parse(Settings.GetValue("EnableAutomationScripts", CategoryName, true.ToString(), "bool"));
            }
        }

        public bool EnableHttps
        {
            set
            {
                this.Settings.SetValue("EnableHttps", value.ToString(), CategoryName, "bool");
            }
            get
            {
                return bool.Parse(Settings.GetValue("EnableHttps", CategoryName, false.ToString(), "bool"));
            }
        }

        [JsonIgnore]
        public string ServerUrl
        {
            get
            {

                if (EnableHttps)
                {
                    return "https://" + HostName;
                }
                else
                {
                    return "http://" + HostName;
                }
            }
        }

        public string ConnectionLocalHostname
        {
            get
            {
                // The default is the IPv4 loopback address.
                return Settings.GetValue("ConnectionLocalHostname", CategoryName, ("127.0.0.1".ToString()));
            }
            set
            {
                this.Settings.SetValue("ConnectionLocalHostname", value.ToString(), CategoryName, "string");
            }
        }

        public bool FirstRun
        {
            get
            {
                return bool.Parse(Settings.GetValue("FirstRun", CategoryName, true.ToString(), "bool"));
            }
            set
            {
                this.Settings.SetValue("FirstRun", value.ToString(), CategoryName, "bool");
            }
        }

        public string LogLevel
        {
            get
            {
                // The default level is "INFO", stored with the "loglevel" type tag.
                return Settings.GetValue("LogLevel", CategoryName, "INFO", "loglevel");
            }
            set
            {
                Settings.SetValue("LogLevel", value, CategoryName, "loglevel");
            }
        }

        /// <summary>
        /// This type exists only to give the default JSON its fields; each entry serializes as an
        /// object with the five PerX numbers.
        /// </summary>
        class RateLimits
        {
            public long PerSecond { get; set; }
            public long PerMinute { get; set; }
            public long PerHour { get; set; }
            public long PerDay { get; set; }
            public long PerWeek { get; set; }
        }

        public string RateLimitConfig
        {
            get
            {

                // Each client key maps to its five limits. For example, "roclient" allows 10 per
                // second and 30 per minute, whereas "serverclient" allows 200 per second.
                var defaultLimits = new Dictionary<string, RateLimits>()
                {
                    { "implicitclient",  new RateLimits ()  { PerSecond = 20,  PerMinute = 100,   PerHour = 30000,   PerDay = 720000,    PerWeek = 5040000 } },
                    { "portal-server",   new RateLimits ()  { PerSecond = 20,  PerMinute = 100,   PerHour = 30000,   PerDay = 720000,    PerWeek = 5040000 } },
                    { "roclient",        new RateLimits ()  { PerSecond = 10,  PerMinute = 30,    PerHour = 1000,    PerDay = 720000,     PerWeek = 5040000 } },
                    { "roclient2",       new RateLimits ()  { PerSecond = 10,  PerMinute = 30,    PerHour = 1000,    PerDay = 720000,     PerWeek = 5040000 } },
                    { "room-server",     new RateLimits ()  { PerSecond = 20,  PerMinute = 100,   PerHour = 30000,   PerDay = 720000,    PerWeek = 5040000 } },
                    { "serverclient",    new RateLimits ()  { PerSecond = 200, PerMinute = 5000,  PerHour = 500000,  PerDay = 5000000,   PerWeek = 35000000 } }, 
                    { "valvavel-server",         new RateLimits ()  { PerSecond = 200, PerMinute = 5000,  PerHour = 500000,  PerDay = 5000000,   PerWeek = 35000000 } },
                    { "legacy-valvavelserver",   new RateLimits ()  { PerSecond = 200, PerMinute = 5000,  PerHour = 500000,  PerDay = 5000000,   PerWeek = 35000000 } },
                    { "syncclient",      new RateLimits ()  { PerSecond = 10,  PerMinute = 30,    PerHour = 1000,    PerDay = 720000,     PerWeek = 5040000 } },
                    { "wayfinderclient", new RateLimits ()  { PerSecond = 10,  PerMinute = 30,    PerHour = 1000,    PerDay = 720000,     PerWeek = 5040000 } },
                    { "conversionserverclient", new RateLimits ()  { PerSecond = 30,  PerMinute = 100,    PerHour = 4000,    PerDay = 720000,     PerWeek = 5040000 } },
                    { "f5d08e2a114b44d8bab3978f9f7828b856f4c0709bb848f29ab963cbbb9e390d", new RateLimits() { PerSecond = 10, PerMinute = 100, PerHour = 1000, PerDay = 720000, PerWeek = 5040000 } },
                    { "appclient",          new RateLimits ()  { PerSecond = 10,  PerMinute = 100,    PerHour = 1000,    PerDay = 720000,     PerWeek = 5040000 } } }; 
                    // The default JSON is rebuilt on every read, even when a stored value exists.
                    string limits = JsonConvert.SerializeObject(defaultLimits);

                string settings = Settings.GetValue("RateLimitConfig", CategoryName, limits);

                // Add the new client if this is a new installation. or the settings are updated.
                if(!settings.Contains("valvavel-server"))
                {
                    // A stored value that lacks the text "valvavel-server" anywhere is replaced by
                    // the full default set, which drops any custom limits. The check is a plain
                    // substring test, not a JSON parse.
                    Settings.SetValue("RateLimitConfig", limits, CategoryName, "string");
                    return limits;
                }

                // Otherwise the stored JSON is returned exactly as stored.
                return settings;      
            }
            set
            {
                Settings.SetValue("RateLimitConfig", value.ToString(), CategoryName, "string");
            }
        }

        public string ApplicationInsightsInstrumentationKey
        {
            get
            {
                return Settings.GetValue("ApplicationInsightsInstrumentationKey", CategoryName, "");
            }
            set
            {
                Settings.SetValue("ApplicationInsightsInstrumentationKey", value.ToString(), CategoryName, "string");
            }
        }

        public bool UseProxy
        {
            set
            {
                // This setter passes no type tag, unlike the other proxy setters.
                this.Settings.SetValue("UseProxy", value.ToString(), CategoryName);
                SetupDefaultProxy();
            }
            get
            {
                return bool.Parse(Settings.GetValue("UseProxy", CategoryName, true.ToString(), "bool"));
            }
        }

        public string ProxyAddress
        {
            set
            {
                this.Settings.SetValue("ProxyAddress", value.ToString(), CategoryName, "string");
                SetupDefaultProxy();
            }
            get
            {
                return Settings.GetValue("ProxyAddress", CategoryName, "".ToString());
            }
        }

        public string ProxyUserName
        {
            set
            {
                this.Settings.SetValue("ProxyUserName", value.ToString(), CategoryName, "string");
                SetupDefaultProxy();
            }
            get
            {
                return Settings.GetValue("ProxyUserName", CategoryName, "".ToString());
            }
        }

        public string ProxyPassword
        {
            set
            {
                this.Settings.SetValue("ProxyPassword", value.ToString(), CategoryName, "password");
                SetupDefaultProxy();
            }
            get
            {
                return Settings.GetValue("ProxyPassword", CategoryName, "".ToString(), "password");
            }
        }

        public bool ProxyBypassOnLocal
        {
            set
            {
                this.Settings.SetValue("ProxyBypassOnLocal", value.ToString(), CategoryName, "bool");
                SetupDefaultProxy();
            }
            get
            {
                return bool.Parse(Settings.GetValue("ProxyBypassOnLocal", CategoryName, true.ToString(), "bool"));
            }
        }

        public string ProxyCredentials
        {
            set
            {
                this.Settings.SetValue("ProxyCredentials", value, CategoryName, "string");
                SetupDefaultProxy();
            }
            get
            {
                return Settings.GetValue("ProxyCredentials", CategoryName, "DefaultNetworkCredentials", "string");
            }
        }

        public void SetupDefaultProxy()
        {
            if (!UseProxy)
            {
                // A null default proxy means web requests connect directly.
                WebRequest.DefaultWebProxy = null;
                return;
            }

            if (string.IsNullOrEmpty(ProxyAddress))
            {
                // With no address configured, the system proxy is used, and credentials are set on
                // that same object after it is assigned.
                WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
                var proxy = WebRequest.DefaultWebProxy;

                SetCredentials(proxy);
                return;
            }

            // The second argument makes local addresses bypass the proxy when ProxyBypassOnLocal
            // is true.
            var webProxy = new WebProxy(ProxyAddress, ProxyBypassOnLocal);

            SetCredentials(webProxy);
            WebRequest.DefaultWebProxy = webProxy;
        }

        private void SetCredentials(IWebProxy proxy)
        {
            // Explicit credentials take precedence; ProxyCredentials is consulted only when no
            // user name is set.
            if (!string.IsNullOrEmpty(ProxyUserName))
            {
                if (proxy is WebProxy webProxy)
                {
                    // UseDefaultCredentials is cleared before Credentials is assigned, so the
                    // explicit NetworkCredential is not replaced by the default ones.
                    webProxy.UseDefaultCredentials = false;
                }
                proxy.Credentials = new NetworkCredential(ProxyUserName, ProxyPassword);
            }
            else
            {
                // This assignment comes first, so any ProxyCredentials value other than the two
                // names below keeps DefaultNetworkCredentials.
                proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                switch (ProxyCredentials)
                {
                    case "DefaultNetworkCredentials":
                        proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                        break;
                    case "DefaultCredentials":
                        proxy.Credentials = CredentialCache.DefaultCredentials;
                        break;
                    default:
                        return;
                }
            }
        }


        public string DebugServerIp
        {
            get
            {
                // The default is the IPv6 loopback address.
                return Settings.GetValue("DebugServerIp", CategoryName, "::1");
            }
            set
            {
                this.Settings.SetValue("DebugServerIp", value.ToString(), CategoryName, "string");
            }
        }
    }
}
