/*
 * Represents a developer application with an active flag, a client id, a secret and a client URI.
 */
using System.Collections.Generic;
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class DevApp : Resource
    {
        #region public properties
        public bool IsActive { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string ClientUri { get; set; }
        public List<string> RedirectUris { get; set; }
        public List<string> PostLogoutRedirectUris { get; set; }
        public List<string> ScopeRestrictions { get; set; }
        #endregion

        /// <summary>
        /// Starts the redirect, post-logout redirect and scope lists empty rather than null, so
        /// callers can add entries straight away.
        /// </summary>
        public DevApp()
        {
            RedirectUris = new List<string>();
            PostLogoutRedirectUris = new List<string>();
            ScopeRestrictions = new List<string>();
        }
    }
}
