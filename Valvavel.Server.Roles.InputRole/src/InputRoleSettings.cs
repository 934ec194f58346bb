/*
 * Stores the role's on/off switch as text in the "Role" group of the typed settings and parses it
 * back to a bool, with "True" passed as the default.
 */
using SolreVan.Contract;
using AldeVel.Models.Settings;

namespace Valvavel.Server.Roles.InputRole
{
    public class InputRoleSettings : TypedSettings, IRoleSettings
    {
        public virtual bool IsActive { 
            get {
                return bool.Parse(Settings.GetValue(nameof(IsActive), "Role", true.ToString(), "string", false));
            }
            set
            {
                Settings.SetValue(nameof(IsActive), value.ToString(), "Role");
            }
        }
    }
}
