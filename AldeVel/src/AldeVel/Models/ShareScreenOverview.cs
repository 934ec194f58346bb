/*
 * Shapes an overview of shared screens as a tree: a site with its identifier, name and description
 * holds groups, and each group holds screens with their share token, password flag, thumbnail and
 * player link. Width and Height are strings here, unlike the int sizes in Media.
 */
using AldeVel.Models.Base;
using System.Collections.Generic;

namespace AldeVel.Models
{
    public class ShareScreenOverview
    {
        public string SiteIdentifier { get; set; }
        public string SiteName { get; set; }
        public string SiteDescription { get; set; }
        public List<ShareScreenOverviewGroup> Groups { get; set; }
    }

    public class ShareScreenOverviewGroup
    {
        public List<ShareScreenOverviewScreen> Screens { get; set; }
    }

    public class ShareScreenOverviewScreen
    {
        public string Identifier { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool ShareProtectedByPassword { get; set; }
        public string ThumbnailUrl { get; set; }
        public string ShareToken { get; set; }
        public string PlayerIdentifier { get; set; }
        public string Width { get; set; }
        public string Height { get; set; }
    }
}
