/*
 * Role contract extended with a data source list update through a publisher service, plus reading
 * plugin models and updating plugin settings.
 */
using System.Collections.Generic;
using AldeVel.Models;
using AldeVel.Models.Settings;
using QuataVel.Services.Interfaces;

namespace QuataVel.Server
{
    public interface IInputRole : IRole
    {
        void UpdateDataSourcesList(IValvavelPublisherService publisherService, string Identifier);
        List<ServicePlugin> GetPluginsAsModel();
        bool UpdatePluginsSettings(BaseSettings serviceSettings, List<ServicePlugin> plugins);
    }
}
