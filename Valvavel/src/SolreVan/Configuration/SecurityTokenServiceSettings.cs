/*
 * Reads and writes the token-service values (issuer, audience, certificate-validation flag, legacy
 * and sync client credentials, and allowed clients) through the inherited Settings store, all
 * under one category name. Scalar values go through GetValue and SetValue with a fallback string
 * and a type tag. The flag is parsed from text on every read. The allowed-client list is held as a
 * JSON array string, converted with Json.NET in both directions. Nothing is cached, so every read
 * goes back to the store.
 */
using System;
using Newtonsoft.Json;
using AldeVel.Models.Settings;

namespace SolreVan.Configuration
{
    public class SecurityTokenServiceSettings : TypedSettings
    {
        public string CategoryName => "SecurityTokenServiceSettings";

        public string Issuer
        {
            get { return Settings.GetValue("Issuer", CategoryName, "https://id.identity.example", "string"); }
            set { Settings.SetValue("Issuer", value, CategoryName, "string"); }
        }

        public string ValvavelServerAudience
        {
            get { return Settings.GetValue("ValvavelServerAudience", CategoryName, "sdm-eu", "string"); }
            set { Settings.SetValue("ValvavelServerAudience", value, CategoryName, "string"); }
        }

        public bool DisablingCertificateValidation
        {
            // Boolean.Parse accepts "True" or "False" in any letter case and throws
            // FormatException on any other stored text. The setter writes bool.ToString(), which
            // gives "True" or "False", so values written through the setter always parse.
            get { return Boolean.Parse(Settings.GetValue("DisablingCertificateValidation", CategoryName, false.ToString(), "bool")); }
            set { Settings.SetValue("DisablingCertificateValidation", value.ToString(), CategoryName, "bool"); }
        }
        
        [Obsolete("Do not use it for new http client development. Will be deleted soon")]
        public string LegacyServerClientId
        {
            // The stored key is "PasswordGrantTypeClientId", not the property name. Look up the
            // setting under that key, and the secret below under "PasswordGrantTypeClientSecret".
            get { return Settings.GetValue("PasswordGrantTypeClientId", CategoryName, "legacy-valvavelserver", "string"); }
            set { Settings.SetValue("PasswordGrantTypeClientId", value, CategoryName, "string"); }
        }

        [Obsolete("Do not use it for new http client development. Will be deleted soon")]
        public string LegacyServerClientSecret
        {
            get { return Settings.GetValue("PasswordGrantTypeClientSecret", CategoryName, "<legacy-client-secret>", "string"); }
            set { Settings.SetValue("PasswordGrantTypeClientSecret", value, CategoryName, "string"); }
        }


        public string SyncServiceClientId
        {
            get { return Settings.GetValue("SyncServiceClientId", CategoryName, "sync", "string"); }
            set { Settings.SetValue("SyncServiceClientId", value, CategoryName, "string"); }
        }

        public string SyncServiceClientScopes
        {
            // The scopes are kept as one space-separated string; the default lists seven entries.
            // Callers that need single scopes have to split it themselves.
            get { return Settings.GetValue("SyncServiceClientScopes", CategoryName, "openid profile email api offline_access sdm-eu sdm-signalr-eu", "string"); }
            set { Settings.SetValue("SyncServiceClientScopes", value, CategoryName, "string"); }
        }

        static readonly string[] DefaultClientsList = { "valvavel-server"};
        public string[] AllowedClients
        {
            get
            {
                // The default array is serialized again on every read and handed over as the
                // fallback. Each read returns a new array, so changing its elements does not
                // change the stored setting.
                var json = JsonConvert.SerializeObject(DefaultClientsList);
                // The value is stored as a JSON array string, and the default serializes to
                // ["valvavel-server"]. A stored string that is not valid JSON makes
                // DeserializeObject throw.
                return JsonConvert.DeserializeObject<string[]>(Settings.GetValue("AllowedClients", CategoryName, json, "string"));
            }
            // Json.NET serializes a null array as "null". A later read then deserializes that to a
            // null array rather than to the default list.
            set { Settings.SetValue("AllowedClients", JsonConvert.SerializeObject(value), CategoryName, "string"); }
        }
    }
}
