/*
 * Links one User to a login at an outside identity provider by storing the provider name and key,
 * the access and refresh tokens, and the name, username and tenant values for that account.
 */
using AldeVel.Models.Settings;

namespace AldeVel.Models
{
    public class ExternalLogin : Base.Entity
    {
        public ExternalLogin()
        {
        }

        public User User { get; set; }
   
        public string LoginProvider { get; set; }

        public string ProviderKey { get; set; }

        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        /// <summary>
        /// UserId is kept as its own string next to the User reference, and nothing in this class
        /// keeps the two in step.
        /// </summary>
        public string UserId { get; set; }
        public string PreferredUsername { get; set; }

        public string Name { get; set; }
        public string TenantId { get; set; }
    }
}
