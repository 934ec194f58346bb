/*
 * Describes a user account with login data, contact data and their confirmation flags, and lock
 * and disable flags. The account also links to its profile, active site, private group and folder,
 * and external logins. Email, lock fields and ADSID are Patchable, while UserProfile is Changable.
 * The constructors create no lists.
 */
using AldeVel.Attributes;
using AldeVel.Models.Base;
using AldeVel.Models.Feeds;
using AldeVel.Models.Profiles;
using AldeVel.Models.Settings;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace AldeVel.Models
{
    public class User : GroupResource
    {
        /// <summary>
        /// The 128-character limit is a data annotation, so it is enforced only where annotation
        /// validation runs.
        /// </summary>
        [System.ComponentModel.DataAnnotations.StringLength(128, ErrorMessage = "max 128 chars")]
        public string Username { get; set; }
        public string Password { get; set; }
        public UserTypes UserType { get; set; }
        [Patchable]
        public string Email { get; set; }
        public bool EmailConfirmed { get; set; }
        public string PhoneNumber { get; set; }
        public bool PhoneNumberConfirmed { get; set; }
        public bool TwoFactorEnabled { get; set; }
        public string WebBrowser { get; set; }
        /// <summary>
        /// LastLogin and LastChangedPassword are non-nullable, so an account with no recorded value
        /// reads DateTimeOffset.MinValue.
        /// </summary>
        public DateTimeOffset LastLogin { get; set; }
        public string EncryptedPassword { get; set; }

        [Changable]
        public UserProfile UserProfile { get; set; }  
        public Site ActiveSite { get; set; }
        public bool ChangePasswordOnFirstLogon { get; set; }
        public DateTimeOffset LastChangedPassword { get; set; }
        public Group PrivateGroup { get; set; }
        public MediaFolder PrivateFolder { get; set; }
        [Patchable]
        public bool DisableLogin { get; set; }
        [Patchable]
        public bool DisableSiteAccess { get; set; }
        [Patchable]
        public string LockReason { get; set; }
 
        public BaseSettings Settings { get; set; }
        public string Language { get; set; }
   
        /// <summary>
        /// UserProfileName is a separate string next to UserProfile, and nothing here keeps the two
        /// in step.
        /// </summary>
        public string UserProfileName { get; set; }
        [Patchable]
        public string ADSID { get; set; }

        #region Extending Cloud
        /// <summary>
        /// InvitationStatus and SID are nullable, so users with no invitation or SID keep null.
        /// </summary>
        public InvitationStatus? InvitationStatus { get; set; }
        public List<ExternalLogin> ExternalLogins { get; set; }
        public Guid? SID { get; set; }

        #endregion

        public User(): base()
        {

        }

        /// <summary>
        /// Chains to the parameterless constructor and then sets Id; ExternalLogins stays null.
        /// </summary>
        public User(int id): this()
        {
            this.Id = id;
        }

    }
}
