/*
 * Describes a layer resource: profile, media, screen layouts, render properties, trigger and
 * action, parent layer and settings, plus the bookings, templates, screens and screen folders tied
 * to it. Both constructors create an empty ScreenLayouts list; every other list, such as Bookings
 * or ConnectedScreens, starts null.
 */
using System.Collections.Generic;
using AldeVel.Attributes;
using AldeVel.Models.Base;
using AldeVel.Models.Common;
using AldeVel.Models.Settings;

namespace AldeVel.Models
{
    public class Layer : GroupResource
    {
        [Changable]
        public LayerProfile LayerProfile { get; set; }

        public Media Media { get; set; }

        public List<ScreenLayout> ScreenLayouts { get; set; }

        [Updatable]
        public RenderProperties RenderProperties { get; set; }
        public TriggerActions TriggerAction { get; set; }


        #region public properties
        public Trigger Trigger { get; set; }

        public bool IsGlobal { get; set; }

        public Layer Parent { get; set; }
        public Media DirectMedia { get; set; }
        public BaseSettings Settings { get; set; }
        public List<Booking> Bookings { get; set; }
        /// <summary>
        /// BookingsCount and AssociatedScreensCount are stored apart from Bookings and
        /// ConnectedScreens, so they need not equal those lists' lengths, which may be null anyway.
        /// </summary>
        public int BookingsCount { get; set; }
        public int AssociatedScreensCount { get; set; }
        public Media Thumbnail { get; set; }
        public List<Media> Templates { get; set; }
        public List<Screen> ConnectedScreens { get; set; }
        public List<ScreenFolder> ConnectedScreenFolders { get; set; }
        #endregion

        public Layer()
        {
            ScreenLayouts = new List<ScreenLayout>();
        }

        public Layer(int id)
        {
            Id = id;
            ScreenLayouts = new List<ScreenLayout>();
        }
    }
}
