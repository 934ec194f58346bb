/*
 * Pairs a folder permission type with the Group it applies to; the two-argument constructor sets
 * both, while the empty one leaves Group null.
 */
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class FolderPermission : Entity
	{
        public FolderPermissionTypes PermissionType { get; set; }

        #region public properties
        public Group Group { get; set; }
        #endregion

        #region public functions
        public FolderPermission()
		{}

        public FolderPermission(FolderPermissionTypes folderPermission, Group group)
        {
            PermissionType = folderPermission;
            Group = group;
        }
        #endregion
	}
}
