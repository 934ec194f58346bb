/*
 * Common role contract: a name, initialization, start with a publisher service, stop, promotion to
 * primary, an IsActive flag, a ServiceRole model and settings updates.
 */
using AldeVel.Models;
using AldeVel.Models.Settings;
using QuataVel.Services.Interfaces;

namespace QuataVel.Server
{
    public interface IRole
    {
        string GetName();
        void InitRole();
        void Start(IValvavelPublisherService valvavelPublisherService);
        void Stop();
        ServiceRole ToModel();
        bool IsActive { get; }
        void PromoteRoleToPrimary();
        bool UpdateSettings(BaseSettings serviceSettings, ServiceRole role);
    }
}
