/*
 * Base contract extended by both IOutputRole and IServerRole: a name, InitRole, Start with a list
 * of server connections, Stop, a model view, an IsActive flag, promotion to primary, and
 * bool-returning settings updates.
 */
using AldeVel.Models;
using AldeVel.Models.Settings;
using System.Collections.Generic;

namespace Valvavel.Contracts.Server
{
    public interface IRole
    {
        string GetName();

        void InitRole();

        void Start(List<IServerConnection> serverConnections);

        void Stop();

        ServiceRole ToModel();

        bool IsActive { get; }

        void PromoteRoleToPrimary();

        bool UpdateSettings(BaseSettings serviceSettings, ServiceRole role);
    }
}
