/*
 * Holds a permission as a string, so it can carry either a PermissionTypes name, through the
 * enum's ToString, or any free-form string passed in directly.
 */
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class Permission : Entity
    {
        public string PermissionType { get; set; }

        public Permission() : base()
        {
        }

        public Permission(int id)
        {
            this.Id = id;
        }

        public Permission(PermissionTypes type) : base()
        {
            this.PermissionType = type.ToString();
        }

        /// <summary>
        /// No check is made that the string matches a PermissionTypes name.
        /// </summary>
        public Permission(string type) : base()
        {
            this.PermissionType = type;
        }

        public Permission(int id, PermissionTypes type) : base()
        {
            this.Id = id;
            this.PermissionType = type.ToString();
        }
    }
}
