namespace Valvavel.Shared.Expansions
{
    /// <summary>
    /// All Expansions referenced throughout the API
    /// </summary>
    public static class ExpansionConstants
    {
        public static class PlayerVersion
        {
            /// <summary>
            /// Expansion names are joined with commas by ExpansionsComposer.AddExpansion.
            /// </summary>
            public const string MediaItem = "mediaitem";
        }

        public static class ResourceExpansions
        {
            public const string MetaData = "metadata";
            /// <summary>
            /// The same name the BaseValvavelSettings constructor refers to for its input.
            /// </summary>
            public const string Settings = "settings";
            public const string Event = "event";
            public const string Groups = "groups";
            public const string Templates = "templates";
        }

        public static class SmartResource
        {
            /// <summary>
            /// Fills MediaItemModel.SmartData.
            /// </summary>
            public const string SmartData = "smartdata";
        }

        public static class TemplateThemesExpansions
        {
            public const string LogoImage = "logoimage";
            public const string Background = "background";
            public const string Fonts = "fonts";
        }
    }
}
