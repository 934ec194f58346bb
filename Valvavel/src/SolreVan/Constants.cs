/*
 * Holds compile-time string constants; because they are const, their values are copied into every
 * referencing assembly at build time.
 */
namespace SolreVan
{
    public static class Constants
    {
        public const string ServerServiceName = "Valvavel Sync 10";
        public const string ServerName = "Valvavel Sync";
        public const string ConfigName = "BelsaZa";
        public const string ServerVersion = "10.8.4.*";
        public const string ServerFileVersion = "10.8.4";
    }
}
