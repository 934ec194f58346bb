/*
 * Reads the current user's proxy settings from the Internet Settings registry key and the
 * process's default network credentials, and exposes them as static properties on a class that
 * cannot be instantiated.
 */
using System;
using System.Net;
using Microsoft.Win32;

namespace SolreVan.Proxy
{
    public class ProxyUtils
    {
        private const string testUrl = "http://www.vendor.example";
        private const string InternetSettings = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";

        private ProxyUtils()
        {
        }
        /// <summary>
        /// Opens the key read-only and returns an empty string when the key or value is missing, so
        /// HasProxy and BypassOnLocal read false in that case.
        /// </summary>
        private static string GetRegValue(string key)
        {
            using RegistryKey internetSettings = Registry.CurrentUser.OpenSubKey(InternetSettings, false);

            if (internetSettings != null)
            {
                object value = internetSettings.GetValue(key);
                if (value != null)
                {
                    return value.ToString();
                }
            }

            return "";
        }

        public static bool HasProxy
        {
            get
            {
                return GetRegValue("ProxyEnable") == "1";
            }
        }

        public static bool BypassOnLocal
        {
            get
            {
                return GetRegValue("ProxyOverride").Contains("<local>");
            }
        }

        /// <summary>
        /// A single address is returned as stored. A per-protocol list yields only its http entry,
        /// so "http=proxy:8080;https=proxy:8443" gives "proxy:8080", and a list without an http
        /// entry gives an empty string.
        /// </summary>
        public static string ProxyUrl
        {
            get
            {
                string proxyUrl = GetRegValue("ProxyServer");
                if (proxyUrl.Contains(";"))
                {
                    if (!proxyUrl.Contains("http="))
                    {
                        return "";
                    }

                    try
                    {
                        return proxyUrl.Substring(proxyUrl.IndexOf("http=") + 5).Split(';')[0];
                    }
                    catch
                    {
                    }

                    return "";

                }

                return proxyUrl;
            }
        }

        /// <summary>
        /// Domain, user name and password come from the default network credentials of the
        /// process's security context.
        /// </summary>
        public static string Domain
        {
            get
            {
                return CredentialCache.DefaultNetworkCredentials.Domain;
            }
        }

        public static string UserName
        {
            get
            {
                return CredentialCache.DefaultNetworkCredentials.UserName;
            }
        }

        public static string Password
        {
            get
            {
                return CredentialCache.DefaultNetworkCredentials.Password;
            }
        }
    }

}
