/*
 * Describes a role a service can take, with its type, active flag and settings; the full
 * constructor sets all three along with the id and name.
 */
using AldeVel.Models.Settings;
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class ServiceRole : Resource
    {
        public bool IsActive { get; set; }

        public ServerRoleType RoleType { get; set; }

        public BaseSettings Settings { get; set; }

        public ServiceRole() : base()
        {
        }

        public ServiceRole(int id, string name, bool isActive, ServerRoleType roleType, BaseSettings settings) : base()
        {
            Id = id;
            Name = name;
            IsActive = isActive;
            RoleType = roleType;
            Settings = settings;
        }
    }
}
