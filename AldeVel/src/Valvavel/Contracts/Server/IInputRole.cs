/*
 * Declares an input server role that refreshes data sources for a server connection and reads or
 * updates settings for its service plugins.
 */
using System.Collections.Generic;
using AldeVel.Models;
using AldeVel.Models.Settings;

namespace Valvavel.Contracts.Server
{
	public interface IInputRole : IRole
	{
		void UpdateDataSourcesList(IServerConnection serverConnection, string Identifier);

		List<ServicePlugin> GetPluginsAsModel();

		bool UpdatePluginsSettings(BaseSettings serviceSettings, List<ServicePlugin> plugins);
	}
}
