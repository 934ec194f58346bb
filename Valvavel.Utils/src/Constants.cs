namespace Valvavel.Utils
{
    public static class Constants
    {
        /// <summary>
        /// Folder beside the binaries that holds the configuration files, e.g. config/service.config.
        /// </summary>
        public const string CONFIG_FOLDER = "config";
    }
}
