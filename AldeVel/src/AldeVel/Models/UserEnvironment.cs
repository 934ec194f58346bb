/*
 * Carries the data for one signed-in user: the user, active site and reachable sites, permissions,
 * settings and themes. It also includes server name and version, cloud and directory flags,
 * subscribed feeds, and the last active invitation. The constructor leaves every reference and
 * list null.
 */
using AldeVel.Models.Base;
using AldeVel.Models.Feeds;
using AldeVel.Models.Settings;
using System;
using System.Collections.Generic;

namespace AldeVel.Models
{
    public class UserEnvironment : Base.Entity
    {
        public UserEnvironment() : base()
        {

        }

        public User User { get; set; }
        public SiteTheme SiteTheme { get; set; }
        public TemplateTheme DefaultTemplateTheme { get; set; }
        public Site ActiveSite { get; set; }
        public List<Site> Sites { get; set; }
        public List<Permission> Permissions { get; set; }
        public BaseSettings Settings { get; set; }
        public bool RunSetup { get; set; }
        [Obsolete("Not used, but keep for old clients to avoid broken mapping")]
        public List<HelpText> HelpTexts { get; set; }
        public string ServerName { get; set; }
        public string ServerVersion { get; set; }
        public bool AdIsActive { get; set; }
        public bool IsCloudService { get; set; }
        public List<Feed> SubscribedFeeds { get; set; }

      

        /// <summary>
        /// The three LastActiveInvitation values are nullable or reference types, so with no
        /// invitation they stay null together unless a caller sets only some of them.
        /// </summary>
        public Guid? LastActiveInvitationCode { get; set; }
        public string LastActiveInvitationSiteId { get; set; }
        public int? LastActiveInvitationSitePlatformVersion { get; set; }

        /// <summary>
        /// SupportedMediaExtensionTypes is one string, not a list, and its format is not defined
        /// here.
        /// </summary>
        public string SupportedMediaExtensionTypes { get; set; }  

    }
}
