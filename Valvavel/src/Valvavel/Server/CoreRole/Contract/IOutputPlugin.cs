using Valvavel.Contracts.Server;
using Valvavel.Server.Configuration;
using System.IO;
using System.Linq;

namespace Valvavel.Server.CoreRole.Contract
{
    /// <summary>
    /// Interface object for all Output Plugins.  By implementing this interface, 
    /// all output plugins can be loaded, controlled, and registered by the server
    /// identically to one another.  
    /// </summary>
    public interface IOutputPlugin
    {
        /// <summary>
        /// Turns a player model into the running player object this plugin drives.
        /// </summary>
        Valvavel.Contracts.Server.IPlayer CreatePlayer(AldeVel.Models.Player Player);
        string GetPluginName();
        string TempFolder { get; }
        void LoadConfig( Valvavel.Server.Configuration.ServerConfiguration config);
        void Stop();
        /// <summary>
        /// Hands the plugin the server connection and the output role it reports to. Stop is the
        /// counterpart.
        /// </summary>
        void Start(IServerConnection serverConnection, IOutputRole outputRole);
        IPluginBaseConfiguration GetConfig();
        IServerConnection ServerConnection { get; }
        bool IsActive { get;  }
        AldeVel.Models.Settings.BaseSettings PluginSettings { get;  }
        string GetSettingsTemplate();

        /// <summary>
        /// Test against a header of a request to determine if it belongs to this plugin. 
        /// This is used for requests from players that don't provide a full URL.
        /// </summary>
        bool MatchHeader();



        /// <summary>
        /// Each registration method returns a device package as a stream. Released streams should
        /// be disposed by the caller.
        /// </summary>
        System.IO.Stream RegisterPlayer();
        /// <summary>
        /// These variants differ only by the package layout they produce for the given file name.
        /// </summary>
        Stream RegisterPlayerSamsungNative(string fileName);
        Stream RegisterPlayerSamsungNativeForce(string fileName);
        Stream RegisterPlayerSamsungPortraitForce(string fileName);
        Stream RegisterPlayerSamsungStretchNative(string fileName);
        Stream RegisterPlayerSamsungStretchPortraitNative(string fileName);
        void UpdatePlayerPackage();
    }
}
