/*
 * Holds a site's visual theme as a logo image and a settings object; the id constructor sets only
 * Id.
 */
using AldeVel.Models.Settings;

namespace AldeVel.Models
{
    public class SiteTheme : Base.Resource
    {

        public Media LogoImage { get; set; }
        public BaseSettings Settings { get; set; }

        public SiteTheme()
        {

        }
        public SiteTheme(int id)
        {
            this.Id = id;
        }

    }
}
