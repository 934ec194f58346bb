/*
 * Models a folder in a screen tree that links up through Parent and down through Folders, and
 * holds Screens. It carries the same kinds of properties as Screen, such as player settings, a
 * fallback image, channels, bookings and sleep behaviour. It implements the same override and
 * inheritance interfaces, with OverriddenProperties starting empty.
 */
using System.Collections.Generic;
using AldeVel.Attributes;
using AldeVel.Models.Base;
using AldeVel.Models.Settings;

namespace AldeVel.Models
{
    public class ScreenFolder : GroupResource, IOverridableProperties, IInheretedProperties, IHasFallbackImageMedia
    {
        /// <summary>
        /// New folders are active unless set otherwise, because IsActive starts as true in every
        /// constructor.
        /// </summary>
        public bool IsActive { get; set; } = true;
        public string Path { get; set; }
        public FolderTypes Type { get; set; }
        public ResourceTypes ResourceType { get; set; }
        [Changable]
        public ScreenFolder Parent { get; set; }
        public List<ScreenFolder> Folders { get; set; }
        public List<Screen> Screens { get; set; }
        public List<string> OverriddenProperties { get; set; } = new List<string>();
        /// <summary>
        /// TreeLevel is stored, not derived from Parent in this class.
        /// </summary>
        public int TreeLevel { get; set; }
        public BaseSettings PlayerSettings { get; set; }
        public string Icon { get; set; }
        public Media FallbackImage { get; set; }
        public List<Layer> UsedChannels { get; set; }
        public List<ScreenChannel> ConnectedChannels { get; set; }
        public List<Booking> Bookings { get; set; }
        public bool IsInherited { get; set; }
        public bool SleepOnEmptySchedule { get; set; }

        #region Constructors

        public ScreenFolder() : base()
        {
            this.Folders = new List<ScreenFolder>();
            this.Screens = new List<Screen>();
        }

        public ScreenFolder(int id)
        {
            this.Id = id;
            this.Folders = new List<ScreenFolder>();
            this.Screens = new List<Screen>();
        }

        public ScreenFolder(int id, string name, string description, string path,
            ScreenFolder parent, FolderTypes type)
        {
            this.Id = id;
            this.Name = name;
            this.Description = description;
            this.Path = path;
            // Assigning Parent does not add this folder to the parent's Folders list.
            this.Parent = parent;
            this.Type = type;
            this.Folders = new List<ScreenFolder>();
            this.Screens = new List<Screen>();
        }
        
        #endregion End of Constructors
    }
}
