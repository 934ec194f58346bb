/*
 * Maps a screen's metadata JSON to a ScreenSupportStatus. Classify reads supportPolicy.Value with
 * case-insensitive property names and accepts it as either an object or a JSON string. It then
 * picks the policy stored under "11" or "10" by API version and converts that policy's level text,
 * falling back to an isSupported flag. Missing pieces, and any parse or cast error, give Unknown
 * instead of an exception.
 */
using System;
using Newtonsoft.Json.Linq;

namespace AldeVel.Models.Status
{
    public static class ScreenSupportStatusClassifier
    {
        private const string SupportPolicyKey = "supportPolicy";
        private const string SupportedLevel = "supported";
        private const string WorksWithLevel = "worksWith";
        private const string LegacySupportedLevel = "legacySupported";
        private const string RetiredLevel = "retired";
        private const string UnsupportedLevel = "unsupported";

        /// <summary>
        /// Callers that pass no apiVersion get version 1, which selects the "10" policy bucket.
        /// </summary>
        public static ScreenSupportStatus Classify(string metaDataJson, int apiVersion = 1)
        {
            // Empty or whitespace text, or the literal JSON text null, counts as no metadata.
            if (string.IsNullOrWhiteSpace(metaDataJson) || metaDataJson == "null")
                return ScreenSupportStatus.Unknown;

            try
            {
                var metaData = JObject.Parse(metaDataJson);
                // Any apiVersion of 2 or more selects "11", so 2 and 5 both read "11", while 1, 0
                // and negative values read "10".
                var versionBucket = apiVersion >= 2 ? "11" : "10";
                // PropertyValue yields null instead of throwing when a level is missing or is not
                // an object, so a missing supportPolicy or Value ends here as Unknown.
                var supportPolicyToken = PropertyValue(PropertyValue(metaData, SupportPolicyKey), "Value");
                if (supportPolicyToken == null)
                    return ScreenSupportStatus.Unknown;

                // A string value is parsed as a second JSON document. A value that is neither a
                // string nor an object makes the cast throw, and the catch turns that into
                // Unknown.
                var supportPolicies = supportPolicyToken.Type == JTokenType.String
                    ? JObject.Parse((string)supportPolicyToken)
                    : (JObject)supportPolicyToken;
                var policy = supportPolicies[versionBucket];
                if (policy == null)
                    return ScreenSupportStatus.Unknown;

                // Trimming and case-insensitive matching mean " WorksWith " returns Supported.
                // Unsupported, retired and legacySupported are tested in that order before the two
                // supported levels.
                var level = ((string)PropertyValue(policy, "level"))?.Trim();
                if (string.Equals(level, UnsupportedLevel, StringComparison.OrdinalIgnoreCase))
                    return ScreenSupportStatus.Unsupported;

                if (string.Equals(level, RetiredLevel, StringComparison.OrdinalIgnoreCase))
                    return ScreenSupportStatus.Retired;

                if (string.Equals(level, LegacySupportedLevel, StringComparison.OrdinalIgnoreCase))
                    return ScreenSupportStatus.Legacy;

                if (string.Equals(level, SupportedLevel, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(level, WorksWithLevel, StringComparison.OrdinalIgnoreCase))
                    return ScreenSupportStatus.Supported;

                // An unrecognised or missing level falls back to isSupported: true gives
                // Supported, while false, null or an absent flag gives Unsupported. A value the
                // cast cannot turn into a bool throws and ends as Unknown.
                return (bool?)PropertyValue(policy, "isSupported") == true
                    ? ScreenSupportStatus.Supported
                    : ScreenSupportStatus.Unsupported;
            }
            catch
            {
                // Malformed JSON, such as an array at the top level, also lands here.
                return ScreenSupportStatus.Unknown;
            }
        }

        /// <summary>
        /// Returns null for a non-object token or a missing name, which lets the calls above be
        /// nested without null checks.
        /// </summary>
        private static JToken PropertyValue(JToken token, string name)
        {
            return (token as JObject)?.Property(name, StringComparison.OrdinalIgnoreCase)?.Value;
        }
    }
}
