/*
 * Describes a screen layout: its layer slots in ScreenLayoutLayers, its theme, example image,
 * render properties, screen type and the screens that use it. ScreenCount is a separate stored
 * number, not computed from Screens. Both constructors create the ScreenLayoutLayers list and no
 * other.
 */
using System.Collections.Generic;
using AldeVel.Attributes;
using AldeVel.Models.Common;
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class ScreenLayout : GroupResource
    {
        #region Properties

        public bool IsDefault { get; set; }

        [Updatable]
        public List<Screen> Screens { get; set; }

        public int ScreenCount { get; set; }

        [Changable]
        public Media ExampleImage { get; set; }

        [Changable]
        public ScreenLayoutTheme Theme { get; set; }

        [Updatable]
        public List<ScreenLayoutLayer> ScreenLayoutLayers { get; set; }

        public RenderProperties RenderProperties { get; set; }

        public ScreenTypes ScreenType { get; set; }
        
        #endregion End of Properties

        #region Constructors

        public ScreenLayout() : base()
        {
            this.ScreenLayoutLayers = new List<ScreenLayoutLayer>();
        }

        public ScreenLayout(int id) : base()
        {
            this.Id = id;
            this.ScreenLayoutLayers = new List<ScreenLayoutLayer>();
        }
        #endregion End of Constructors
    }
}
