/*
 * Binds a set of sites to a profile and starts the Sites list empty.
 */
using System.Collections.Generic;

namespace AldeVel.Models.Profiles
{
    public class SiteProfile : BaseProfile
    {
        public List<Site> Sites { get; set; }
        public SiteProfile()
            : base()
        {
            Sites = new List<Site>();
        }
    }
}
