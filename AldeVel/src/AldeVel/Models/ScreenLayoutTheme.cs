/*
 * Groups the media a layout theme uses (logo, sprite sheet, background and font) with its settings
 * and the layouts that use it. Neither constructor creates ScreenLayouts, so it stays null until
 * assigned.
 */
using System.Collections.Generic;
using AldeVel.Models.Settings;
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class ScreenLayoutTheme : Resource
    {
        #region Properties

        public Media LogoImage { get; set; }

        public Media SpriteSheet { get; set; }

        public Media Background { get; set; }
        public Media Font { get; set; }

        public BaseSettings Settings { get; set; }

        public List<ScreenLayout> ScreenLayouts { get; set; }

        #endregion End of Properties

        #region Constructors
        public ScreenLayoutTheme() : base()
        {
        }

        public ScreenLayoutTheme(int id) : base()
        {
            this.Id = id;
        }
        #endregion End of Constructors
    }
}
