/*
 * Exposes the server service's settings as typed properties stored under the Service category.
 * Each getter reads through Settings with a default, and each setter writes back. Time values that
 * fail to parse fall back to their default without rewriting the store. The IP address and
 * assembly version are computed rather than stored, and JsonIgnore keeps them out of
 * serialization. Every proxy setter stores its value and then calls SetupDefaultProxy, which
 * rebuilds WebRequest.DefaultWebProxy for the whole process from the current settings.
 */
using Configuration = System.Configuration;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Net;
using System.ServiceModel.Channels;

using AldeVel.Models.Settings;

using Newtonsoft.Json;

using log4net;

using Valvavel.Utils.Configuration;
using Valvavel.Utils.Tools;
using System.Security.Policy;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace Valvavel.Server.Configuration
{
    public class ServerSettings:TypedSettings
    {
        /// <summary>
        /// Passed as the category on every read and write in this class.
        /// </summary>
        public string CategoryName => "Service";

        [JsonIgnore]
        public IPAddress IPAddress
        {
            get
            {
                // Looked up on every access and never stored.
                return IPUtils.GetMyIp();
            }
        }

        private string _hostName;
        /// <summary>
        /// With no stored name, this falls back to the host the current WCF request was addressed
        /// to, for that request only, or to the local IP outside a request, which is then saved, so
        /// later reads return it.
        /// </summary>
        public string HostName 
        {
            get 
            {
                // The store is read on every get, so the field only mirrors the last value read or
                // set.
                _hostName = Settings.GetValue("HostName", CategoryName, "", "string", false);
                if (String.IsNullOrEmpty(_hostName)) 
                {
                    if (OperationContext.Current != null) 
                    {
                        // Returning here skips the save below.
                        return OperationContext.Current.IncomingMessageHeaders.To.Host;
                    } 
                    else 
                    {
                        _hostName = IPAddress.ToString();
                    }
                    Settings.SetValue("HostName", _hostName.ToString(), CategoryName, "string");
                }
                return _hostName;
            }
            set 
            {
                _hostName = value;
                Settings.SetValue("HostName", value.ToString(), CategoryName, "string");
            }

        }

        [JsonIgnore]
        public string Version 
        {
            get 
            {
                // The version of the assembly containing this class. Version.ToString gives all
                // four parts: major, minor, build and revision.
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public TimeSpan ServiceRestartWaitTime
        {
            get
            {
                try
                {
                    // Stored text that TimeSpan.Parse rejects yields the 10-second default, and
                    // the bad text stays in the store.
                    return TimeSpan.Parse(Settings.GetValue("ServiceRestartWaitTime", CategoryName, new TimeSpan(0,0,10).ToString(), "timespan", false));
                }
                catch
                {
                    return new TimeSpan(0, 0, 10);
                }
            }
            set
            {
                Settings.SetValue("ServiceRestartWaitTime", value.ToString(), CategoryName, "timespan");
            }
        }

        public string Identifier
        {
            // The default handed to GetValue is a new GUID text ending in _SY, generated again on
            // each read.
            get { return Settings.GetValue("Identifier", CategoryName, Guid.NewGuid().ToString() + "_SY"); }
            set { Settings.SetValue("Identifier", value.ToString(), CategoryName, "string"); }
        }

        public TimeSpan ServerCheckInterval
        {
            get
            {
                try
                {
                    // Default one second; bad text falls back the same way.
                    return TimeSpan.Parse(Settings.GetValue("ServerCheckInterval", CategoryName, new TimeSpan(0, 0, 1).ToString(), "timespan", false));
                }
                catch
                {
                    return new TimeSpan(0, 0, 1);
                }
            }
            set
            {
                Settings.SetValue("ServerCheckInterval", value.ToString(), CategoryName, "timespan");
            }
        }

        public TimeSpan ServerRetryInterval
        {
            get
            {
                try
                {
                    // Default 30 seconds; bad text falls back the same way.
                    return TimeSpan.Parse(Settings.GetValue("ServerRetryInterval", CategoryName, new TimeSpan(0, 0, 30).ToString(), "timespan", false));
                }
                catch
                {
                    return new TimeSpan(0, 0, 30);
                }
            }
            set
            {
                Settings.SetValue("ServerRetryInterval", value.ToString(), CategoryName, "timespan");
            }
        }

        public TimeSpan DelayBeforeServerIsOffline
        {
            get
            {
                try
                {
                    // Default 20 seconds; bad text falls back the same way.
                    return TimeSpan.Parse(Settings.GetValue("DelayBeforeServerIsOffline", CategoryName, new TimeSpan(0, 0, 20).ToString(), "timespan", false));
                }
                catch
                {
                    return new TimeSpan(0, 0, 20);
                }
            }
            set
            {
                Settings.SetValue("DelayBeforeServerIsOffline", value.ToString(), CategoryName, "timespan");
            }
        }

        public bool FirstRun
        {
            get
            {
                // No fallback: text that bool.Parse rejects throws FormatException.
                return bool.Parse(Settings.GetValue("FirstRun", CategoryName, true.ToString(), "bool", false));
            }
            set
            {
                Settings.SetValue("FirstRun", value.ToString(), CategoryName, "bool");
            }
        }

        public string LogLevel 
        {
            get
            {
                // Returned as stored text. Nothing here checks that it names a known log4net
                // level.
                return Settings.GetValue("LogLevel", CategoryName, "INFO", "loglevel", false);
            }

            set
            {
                Settings.SetValue("LogLevel", value, CategoryName, "loglevel");
            }
        }

        /// <summary>
        /// Shape of one client's limits in the RateLimitConfig JSON. It is private, so here it only
        /// builds the default.
        /// </summary>
        private class RateLimits 
        {
            public long PerDay { get; set; }
            public long PerHour { get; set; }
            public long PerMinute { get; set; }
            public long PerSecond { get; set; }
            public long PerWeek { get; set; }
        }

        public string RateLimitConfig
        {
            get
            {
                // Serialized anew on every read. Json.NET writes each dictionary key as a property
                // name holding the five limit fields in declaration order.
                var defaultValue = JsonConvert.SerializeObject(new Dictionary<string, RateLimits> 
                {
                    {"implicitclient", new RateLimits {PerSecond = 20, PerMinute = 100, PerHour = 30000, PerDay = 720000,PerWeek = 5040000}},
                    {"1d73be80918b41618051079812fd5419valvavel", new RateLimits {PerSecond = 20, PerMinute = 100, PerHour = 30000, PerDay = 720000,PerWeek = 5040000}},
                    {"roclient", new RateLimits {PerSecond = 10, PerMinute = 30, PerHour = 1000, PerDay = 720000,PerWeek = 5040000}},
                    {"roclient2", new RateLimits {PerSecond = 10, PerMinute = 30, PerHour = 1000, PerDay = 720000,PerWeek = 5040000}},
                    {"d4df3100-c283-46dd-8cf1-736fcc337186", new RateLimits {PerSecond = 20, PerMinute = 100, PerHour = 30000, PerDay = 720000,PerWeek = 5040000}},
                    {"serverclient", new RateLimits {PerSecond = 200, PerMinute = 5000, PerHour = 500000, PerDay = 5000000,PerWeek = 35000000}},
                    {"syncclient", new RateLimits {PerSecond = 10, PerMinute = 30, PerHour = 1000, PerDay = 720000,PerWeek = 5040000}},
                    {"wayfinderclient", new RateLimits {PerSecond = 10, PerMinute = 30, PerHour = 1000, PerDay = 720000,PerWeek = 5040000}},
                    {"conversionserverclient", new RateLimits {PerSecond = 30, PerMinute = 100, PerHour = 4000, PerDay = 720000,PerWeek = 5040000}},
                    {"f5d08e2a114b44d8bab3978f9f7828b856f4c0709bb848f29ab963cbbb9e390d", new RateLimits {PerSecond = 10, PerMinute = 100, PerHour = 1000, PerDay = 720000,PerWeek = 5040000}},
                    {"appclient", new RateLimits {PerSecond = 10, PerMinute = 100, PerHour = 1000, PerDay = 720000,PerWeek = 5040000}},
                
                });
                string rateLimitConfig = Settings.GetValue("RateLimitConfig", CategoryName, defaultValue);

                // A stored config that lacks this one key is overwritten with the full default,
                // and the default is returned. For example, a stored config with only an appclient
                // entry comes back as the whole default list, so its custom limits are lost.
                if (!rateLimitConfig.Contains("d4df3100-c283-46dd-8cf1-736fcc337186"))
                {
                    Settings.SetValue("RateLimitConfig", defaultValue, CategoryName, "string");
                    return defaultValue;
                }

                return rateLimitConfig;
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
                // Defaults to empty text.
                return Settings.GetValue("ApplicationInsightsInstrumentationKey", CategoryName, "", "string", false);
            }
            set
            {
                Settings.SetValue("ApplicationInsightsInstrumentationKey", value.ToString(), CategoryName, "string");
            }
        }

        public bool UseProxy
        {
            get
            {
                // Defaults to true. Reading alone does not apply the proxy; SetupDefaultProxy must
                // run, as the setters do.
                return bool.Parse(Settings.GetValue("UseProxy", CategoryName, true.ToString(), "bool", false));
            }
            set
            {
                Settings.SetValue("UseProxy", value.ToString(), CategoryName);
                SetupDefaultProxy();
            }
        }

        public string ProxyAddress
        {
            get
            {
                return Settings.GetValue("ProxyAddress", CategoryName, "".ToString());
            }
            set
            {
                Settings.SetValue("ProxyAddress", value.ToString(), CategoryName, "string");
                SetupDefaultProxy();
            }
        }

        public string ProxyUserName
        {
            get
            {
                return Settings.GetValue("ProxyUserName", CategoryName, "".ToString());
            }
            set
            {
                Settings.SetValue("ProxyUserName", value.ToString(), CategoryName, "string");
                SetupDefaultProxy();
            }
        }

        public string ProxyPassword
        {
            get
            {
                // Stored and read with the password type, unlike the other proxy strings.
                return Settings.GetValue("ProxyPassword", CategoryName, "".ToString(), "password", false);
            }
            set
            {
                Settings.SetValue("ProxyPassword", value.ToString(), CategoryName, "password");
                SetupDefaultProxy();
            }
        }

        public bool ProxyBypassOnLocal
        {
            get
            {
                return bool.Parse(Settings.GetValue("ProxyBypassOnLocal", CategoryName, true.ToString(), "bool", false));
            }
            set
            {
                Settings.SetValue("ProxyBypassOnLocal", value.ToString(), CategoryName, "bool");
                SetupDefaultProxy();
            }
        }

        public string ProxyCredentials
        {
            get
            {
                // Only DefaultNetworkCredentials and DefaultCredentials change behaviour in
                // SetCredentials. Any other text leaves the network default in place.
                return Settings.GetValue("ProxyCredentials", CategoryName, "DefaultNetworkCredentials", "string", false);
            }
            set
            {
                Settings.SetValue("ProxyCredentials", value, CategoryName, "string");
                SetupDefaultProxy();
            }
        }

        /// <summary>
        /// Set the default proxy for all web requests.
        /// </summary>
        public void SetupDefaultProxy()
        {
            // With UseProxy on and no address, the system proxy is used. With an address, a
            // WebProxy is built from it with ProxyBypassOnLocal. With UseProxy off, the default
            // proxy is cleared.
            if (UseProxy)
            {
                if (string.IsNullOrEmpty(ProxyAddress))
                {
                    WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
                    // The system proxy gets its credentials after it becomes the default, and the
                    // custom proxy gets them before. Either way, the object that ends up as the
                    // default carries them.
                    SetCredentials(WebRequest.DefaultWebProxy);
                }
                else
                {
                    // This constructor parses the address as a URI. Text it cannot parse throws
                    // UriFormatException out of whichever setter triggered this call.
                    WebProxy proxy = new WebProxy(ProxyAddress, ProxyBypassOnLocal);
                    SetCredentials(proxy);
                    WebRequest.DefaultWebProxy = proxy;
                }
            }
            else
            {
                // With a null default proxy, web requests connect without a proxy.
                WebRequest.DefaultWebProxy = null;
            }
        }

        /// <summary>
        /// A non-empty ProxyUserName takes precedence over ProxyCredentials and is paired with
        /// ProxyPassword.
        /// </summary>
        private void SetCredentials(IWebProxy proxy)
        {
            if (!string.IsNullOrEmpty(ProxyUserName))
            {
                // UseDefaultCredentials exists only on WebProxy, so it is switched off only when
                // the proxy is one. Either way, explicit credentials are then set.
                var webProxy = proxy as WebProxy;
                if (webProxy != null)
                {
                    webProxy.UseDefaultCredentials = false;
                }
                proxy.Credentials = new NetworkCredential(ProxyUserName, ProxyPassword);
                return;
            }

            // Default configuration
            proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
            // An unrecognised value matches neither case and keeps the assignment above.
            switch (ProxyCredentials)
            {
                case "DefaultNetworkCredentials":
                    {
                        proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                        break;
                    }
                case "DefaultCredentials":
                    {
                        proxy.Credentials = CredentialCache.DefaultCredentials;
                        break;
                    }
            }
        }

        public string DebugServerIp
        {
            // The default ::1 is the IPv6 loopback address.
            get { return Settings.GetValue("DebugServerIp", CategoryName, "::1", "string", false); }
            set { Settings.SetValue("DebugServerIp", value.ToString(), CategoryName, "string"); }
        }
    }
}
