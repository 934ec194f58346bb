/*
 * Models a site, the container that owns users, groups, screens, players, media, themes, licenses
 * and profiles. A site links to its parent by reference and by identifier string, and to its
 * children through Children. Scalar settings such as directory and identity-provider identifiers,
 * storage capacity and customer id are marked Patchable. Parent and Theme are marked Changable.
 * The parameterless constructor prepares most collections for use, while the id constructor builds
 * a bare reference object with only Id set.
 */
using AldeVel.Attributes;
using AldeVel.Models.Base;
using AldeVel.Models.Feeds;
using AldeVel.Models.Profiles;
using AldeVel.Models.Settings;
using System;
using System.Collections.Generic;

namespace AldeVel.Models
{
    public class Site : Resource
    {
        [Patchable]
        public string LDAPName { get; set; }
        [Patchable]
        public string AdfsGroupClaim { get; set; } 
        [Patchable]
        public string AzureTenantId { get; set; }
        [Patchable]
        public string AzureGroupId { get; set; }
        /// <summary>
        /// ParentSiteIdentifier and Parent are set separately, and nothing in this class keeps them
        /// consistent.
        /// </summary>
        public string ParentSiteIdentifier { get; set; }
        [Changable]
        public Site Parent { get; set; }
        public string Path { get; set; }
        public SiteTypes SiteType { get; set; }
        [Changable]
        public SiteTheme Theme { get; set; }

        public BaseSettings Settings { get; set; }

        /// <summary>
        /// UsedMediaStorage has no Patchable mark, unlike MediaStorageCapacity below it, and no
        /// code here compares the two.
        /// </summary>
        public long UsedMediaStorage { get; set; }
        [Patchable]
        public long MediaStorageCapacity { get; set; }
        public List<SiteProfile> SiteProfiles { get; set; }
        public List<SiteTheme> SiteThemes { get; set; }
        public List<ScreenLayoutTheme> ScreenLayoutThemes { get; set; }

        public List<LicenseKey> Licenses { get; set; }
        public List<Service> Services { get; set; }
        public List<Trigger> Triggers { get; set; }
        public  List<PlayerProfile> PlayerProfiles { get; set; }
        public List<User> Users { get; set; }
        public List<Group> Groups { get; set; }
        public List<Screen> Screens { get; set; }
        public List<Layer> Layers { get; set; }
        public List<Player> Players { get; set; }
        public List<ScreenLayout> ScreenLayouts { get; set; }
        public List<UserProfile> UserProfiles { get; set; }
        public SiteProfile SiteProfile { get; set; }
        public List<Site> Children { get; set; }
        public List<Permission> Permissions { get; set; }
        public List<MediaFolder> Folders { get; set; }
        public List<ScreenFolder> ScreenFolders { get; set; }
        public List<LicenseFeature> LicenseFeatures { get; set; }
        /// <summary>
        /// Tag2 is a list of Tag entities and stays null after either constructor runs.
        /// </summary>
        public List<Tag> Tag2 { get; set; }
        public List<TagFilter> TagFilters { get; set; }
        public List<Booking> Bookings { get; set; }
        public List<TemplateTheme> TemplateThemes { get; set; }
        public List<TemplateDatasource> TemplateDatasources { get; set; }
        public List<Media> Media { get; set; }

        [Patchable]
        public long CustomerId { get; set; }

        public int PlatformVersion { get; set; }
        [Patchable]
        [Obsolete("Use LicenseFeatures instead")]
        public bool SMSUP_OK { get; set; }

        public string ShareScreenToken { get; set; }
        /// <summary>
        /// LicenseUpdate is a non-nullable DateTime, so an unset value reads as DateTime.MinValue.
        /// </summary>
        public DateTime LicenseUpdate { get; set; }
        public TemplateTheme DefaultTemplateTheme { get; set; }

        public string Slug { get; set; }
        public string CountryCode { get; set; }
        public string BusinessCode { get; set; }

        /// <summary>
        /// Creates empty lists for players, layouts, users, layers, screens, user, player and site
        /// profiles, services, triggers, licenses, themes, folders, template themes and
        /// datasources, and sets Description and LDAPName to "". Groups, Children, Permissions,
        /// ScreenFolders, LicenseFeatures, Tag2, TagFilters, Bookings and Media stay null.
        /// </summary>
        public Site()
        {
            Players = new List<Player>();
            ScreenLayouts = new List<ScreenLayout>();
            Users = new List<User>();
            Layers = new List<Layer>();
            Screens = new List<Screen>();
            UserProfiles = new List<UserProfile>();
            Services = new List<Service>();
            Triggers = new List<Trigger>();
            Description = "";
            LDAPName = "";
            Licenses = new List<LicenseKey>();
            PlayerProfiles = new List<PlayerProfile>();
            SiteProfiles = new List<SiteProfile>();
            SiteThemes = new List<SiteTheme>();
            ScreenLayoutThemes = new List<ScreenLayoutTheme>();
            Folders = new List<MediaFolder>();
            TemplateThemes = new List<TemplateTheme>();
            TemplateDatasources = new List<TemplateDatasource>();
        }

        /// <summary>
        /// This constructor does not chain to the one above, so every list is null and Description
        /// and LDAPName are not set to "". The parameter is named Id, which shadows the property,
        /// so the assignment needs this.Id.
        /// </summary>
        public Site(int Id)
        {
            this.Id = Id;
        }
    }
}
