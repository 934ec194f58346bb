/*
 * Models a folder node in a media library tree: each folder points up through Parent and down
 * through Folders, and holds its Media items, permission entries and size figures. The
 * parameterless and id constructors create empty Folders, Media, Groups and FolderPermissions
 * lists, so callers can add to them at once. The full constructor fills the descriptive fields and
 * the parent link, and creates the Folders, Media and Groups lists.
 */
using System.Collections.Generic;
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    using System;
    using AldeVel.Attributes;

    public class MediaFolder : GroupResource
    {
        public bool IsDataSource { get; set; }
        public string Path { get; set; }
        public string FullPath { get; set; }
        public Media FolderMediaItem { get; set; }
        public DataSource DataSource { get; set; }
        public long Size { get; set; }
        /// <summary>
        /// MaxSize is only stored here; nothing in this class compares it with Size.
        /// </summary>
        public long MaxSize { get; set; }
        public FolderTypes Type { get; set; }
        public ResourceTypes ResourceType { get; set; }
        public bool PublishAsPodcast { get; set; }
        /// <summary>
        /// Parent is the only upward link; setting it does not add this folder to the parent's
        /// Folders list, so the caller has to keep both sides in step.
        /// </summary>
        [Changable]
        public MediaFolder Parent { get; set; }
        public List<MediaFolder> Folders { get; set; }
        public List<Media> Media { get; set; }
        public List<FolderPermission> FolderPermissions { get; set; }
        [Patchable]
        public bool StopInheritance { get; set; }
        public FolderPermissionTypes SessionPermission { get; set; }
        public string Icon { get; set; }
        public bool IsFavorite { get; set; }

        #region Constructors

        public MediaFolder() : base()
        {
            this.Folders = new List<MediaFolder>();
            this.Media = new List<Media>();
            this.Groups = new List<Group>();
            FolderPermissions = new List<FolderPermission>();
        }

        public MediaFolder(int id)
        {
            this.Id = id;
            this.Folders = new List<MediaFolder>();
            this.Media = new List<Media>();
            this.Groups = new List<Group>();
            FolderPermissions = new List<FolderPermission>();
        }

        public MediaFolder(int id, string name, string description, string path, bool isDataSource, bool isPublic, long maxSize, MediaFolder parent, FolderTypes type)
        {
            this.Id = id;
            this.Name = name;
            this.Description = description;
            this.Path = path;
            this.IsDataSource = isDataSource;
            this.IsPublic = isPublic;
            this.MaxSize = maxSize;
            this.Parent = parent;
            this.Type = type;

            this.Folders = new List<MediaFolder>();
            this.Media = new List<Media>();
            this.Groups = new List<Group>();
        }

        #endregion End of Constructors
    }
}
