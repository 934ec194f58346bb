/*
 * Defines a user profile that maps directory, ADFS and Azure group identifiers to a user type. The
 * profile also holds its member users and granted permissions.
 */
using System.Collections.Generic;
using AldeVel.Attributes;

namespace AldeVel.Models.Profiles
{
    public class UserProfile : BaseProfile
    {
        #region Properties
        [Patchable]
        public string LDAPName { get; set; }
        [Patchable] 
        public string AdfsGroupClaim { get; set; }
        [Patchable]
        public string AzureGroupId { get; set; }
        [Updatable]
        public List<User> Users { get; set; }

        [Patchable]
        public UserTypes UserType { get; set; }

        public List<Permission> Permissions { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// New profiles default to UserTypes.Normal with empty Users and Permissions lists, so
        /// callers do not have to check them for null.
        /// </summary>
        public UserProfile()
            : base()
        {
            UserType = UserTypes.Normal;
            Users = new List<User>();
            Permissions = new List<Permission>();
        }

        #endregion
    }
}
