using AldeVel.Models;
using AldeVel.Models.Settings;
using SolreVan.Configuration;
using Valvavel.Contracts.Server;
using Valvavel.Server.Roles.InputRole;
using Valvavel.Utils.Configuration;

namespace Valvavel.Server.Plugins.SynchronizedFolder
{
    /// <summary>
    /// Input plugin for data sources of the module "Synchronized Folder": each keeps the media
    /// folder of its data source in line with the files of a folder (data source setting Path).
    /// </summary>
    public class SynchronizedFolderPlugin : BaseInputPlugin<SynchronizedFolderConfiguration, SynchronizedFolderSettings>
    {
        public const string ModuleName = "Synchronized Folder";

        public override IDataSource CreateDataSource(DataSource dataSource)
        {
            return new SynchronizedFolderDataSource(this, dataSource);
        }

        public override string GetPluginName()
        {
            return ModuleName;
        }

        public override InputDataTypes GetDataType()
        {
            return InputDataTypes.MediaLibraryFolder;
        }
    }

    /// <summary>
    /// The plugin's own configuration file, config/synchronizedFolder.config.
    /// </summary>
    [ConfigName("synchronizedFolder")]
    public class SynchronizedFolderConfiguration : InputPluginBaseConfiguration<SynchronizedFolderConfiguration>
    {
    }

    /// <summary>
    /// Settings of one data source.
    /// </summary>
    public class SynchronizedFolderSettings : TypedSettings
    {
        /// <summary>
        /// The folder whose files are synchronized.
        /// </summary>
        public string Path
        {
            get { return Settings.GetValue("Path"); }
            set { Settings.SetValue("Path", value); }
        }
    }
}
