/*
 * Exposes three auto-provisioning strings (client id, client secret and scopes) as typed
 * properties over the inherited Settings store, all filed under one category name. Each getter
 * reads its key with a fallback string, and each setter writes the same key back with the "string"
 * type tag.
 */
using Newtonsoft.Json;
using AldeVel.Models.Settings;

namespace SolreVan.Configuration
{
    public class AutoProvisioningTokenSettings : TypedSettings
    {
        public string CategoryName => "AutoprovisioningTokenSettings";

        public string AutoProvisioningClientId
        {
            // The key is spelled "AutoprovisioningClientId" in both the getter and the setter. It
            // differs in case from the property name, so searches for the stored entry must use
            // this spelling.
            get { return Settings.GetValue("AutoprovisioningClientId", CategoryName, "autoprovision", "string"); }
            set { Settings.SetValue("AutoprovisioningClientId", value, CategoryName, "string"); }
        }

        public string AutoProvisioningClientSecret
        {
            get { return Settings.GetValue("AutoProvisioningClientSecret", CategoryName, "secret", "string"); }
            set { Settings.SetValue("AutoProvisioningClientSecret", value, CategoryName, "string"); }
        }

        public string AutoProvisioningScopes
        {
            get { return Settings.GetValue("AutoProvisioningScopes", CategoryName, "sts", "string"); }
            set { Settings.SetValue("AutoProvisioningScopes", value, CategoryName, "string"); }
        }
    }
}
