/*
 * Role contract that extends IRole with lookup of an IPlayer by string identifier, plugin listing
 * and plugin settings updates, and PlayerEvent handling; the player-list and package updates each
 * take a server connection together with an identifier.
 */
namespace Valvavel.Contracts.Server
{
    using AldeVel.Models;
    using AldeVel.Models.Events;
    using AldeVel.Models.Settings;
    using System.Collections.Generic;

    public interface IOutputRole : IRole
    {
        void UpdatePlayerList(IServerConnection serverConnection, string Identifier);

        void UpdatePlayerPackage(IServerConnection serverConnection, string Identifier);

        IPlayer GetPlayer(string identifier);

        List<ServicePlugin> GetPluginsAsModel();

        bool UpdatePluginsSettings(BaseSettings serviceSettings, List<ServicePlugin> plugins);

        void HandleEvent(PlayerEvent playerEvent);
    }
}
