namespace Valvavel.Shared
{
    /// <summary>
    /// Bunch of constants that are nice to know
    /// </summary>
    public static class ValvavelConstants
    {
        /// <summary>
        /// Length limits for resource name, description and user fields.
        /// </summary>
        public const int ResourceNameMaximumLength = 256;
        public const int ResourceDescriptionMaximumLength = 2000;
        public const int ResourceCreateUserMaximumLength = 128;
        public const int ResourceModifiedUserMaximumLength = 128;

        // Timeout constant for the portal to wait for request, this is being called on CLIENT side
        public const int PortalRequestTimeout = 5; // in seconds
        /// <summary>
        /// Both timeouts are in seconds.
        /// </summary>
        public const int CloudFileSyncClientTimeout = 5; // in seconds

        public static class LicenseTypes
        {
            public const string Smsup = "SMSUP";
            public const string Screen = "SCREEN";
            public const string Webplayer = "WEBPLAYER";
        }

        public static class Media
        {
            public const int OriginalMediaUrlMaxLength = 256;
            /// <summary>
            /// Width in pixels.
            /// </summary>
            public const int SmallThumbnailWidth = 300;
        }

        /// <summary>
        /// PlayerVersions
        /// </summary>
        public static class PlayerVersions {
            public const int VersionMaxLength = 256;
            public const int VersionKeyMaxLength = 256;
        }

        public static class Players
        {
            public const int IpAddressMaxLength = 256;
            public const int VersionMaxLength = 256;
            public const int RegistrationCodeMaxLength = 256;
            /// <summary>
            /// Much shorter than the other player fields, so longer status text will not fit.
            /// </summary>
            public const int StatusMaxLength = 16;
            public const int OSMaxLength = 256;
        }

        public static class RenderProperties
        {
            public const int WidthMaxLength = 256;    // In bytes but should use Length so shouldn't matter
            public const int HeightMaxLength = 256;   // In bytes but should use Length so shouldn't matter
        }

        public static class Settings
        {
            public static class Types
            {
                /// <summary>
                /// The type used when none is given; the typed media settings use "int", "bool" and
                /// enum names instead.
                /// </summary>
                public const string String = "string";
            }
        }

        public static class Sites
        {
            public const int LdapNameMaxLength = 1024;
            public const int AdfsGroupClaimMaxLength = 256;
            public const int AzureTenantIdMaxLength = 64;
            public const int AzureGroupIdMaxLength = 64;
            public const int PathMaxLength = 1024;
            public const int SlugMaxLength = 256;

            /// <summary>
            /// Maximum length of business code
            /// </summary>
            public const int BusinessCodeMaxLength = 20;
        }
    }
}
