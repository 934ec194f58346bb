/*
 * Describes a group that ties users to the screens, layers, triggers, feeds, tag filters, layouts,
 * media folders and other resources they share. It also holds flags for which kinds of new items
 * join the group, and Members and MemberOf lists for nesting groups. Most scalar settings carry
 * Patchable and most resource lists carry Updatable. ScreenFolders, TemplateDatasources,
 * GlobalStates and the tree fields carry neither attribute.
 */
using AldeVel.Attributes;
using AldeVel.Models.Base;
using AldeVel.Models.Feeds;
using AldeVel.Models.Settings;
using System;
using System.Collections.Generic;

namespace AldeVel.Models
{
    public class Group : Resource
    {
        [Patchable]
        public string LDAPName { get; set; }
        [Patchable]
        public string AdfsGroupClaim { get; set; }
        [Patchable]
        public string AzureGroupId { get; set; }

        [Updatable]
        public List<User> Users { get; set; }
        [Updatable]
        public List<Screen> Screens { get; set; }
        [Updatable]
        public List<Layer> Layers { get; set; }
        [Updatable]
        public List<Trigger> Triggers { get; set; }
        [Updatable]
        public List<Feed> Feeds { get; set; }
        [Updatable]
        public List<TagFilter> TagFilters { get; set; }
        [Updatable]
        public List<ScreenLayout> ScreenLayouts { get; set; }
        [Updatable]
        public List<MediaFolder> MediaFolders { get; set; }

        public List<ScreenFolder> ScreenFolders { get; set; }
        public List<TemplateDatasource> TemplateDatasources { get; set; }
        public List<GlobalState> GlobalStates { get; set; }
        /// <summary>
        /// Path and TreeLevel are set from outside, and nothing here derives one from the other.
        /// </summary>
        public string Path { get; set; }
        public int TreeLevel { get; set; }
        public GroupTypes Type { get; set; }

        [Patchable]
        public bool AddNewUsers { get; set; }
        [Patchable]
        public bool AddNewChannels { get; set; }
        [Patchable]
        public bool AddNewDatasources { get; set; }
        /// <summary>
        /// The nullable enum lets an unset value stay apart from every AddNewCategoryPermission
        /// member.
        /// </summary>
        [Patchable]
        public AddNewCategoryPermission? AddNewTemplateCategories { get; set; }
        [Patchable]
        public bool AddNewMediaLibraryFolders { get; set; }
        [Patchable]
        public bool AddNewFeeds { get; set; }
        [Patchable]
        public bool SendPlayerStatusEmail { get; set; }
        /// <summary>
        /// MemberOf and Members are separate lists, so adding a group to one does not add the
        /// reverse entry to the other.
        /// </summary>
        public List<Group> MemberOf { get; set; }
        public List<Group> Members { get; set; }
        public bool IsInherited { get; set; }
        public bool IsPresentInParent { get; set; }

        /// <summary>
        /// Only Users, Screens, Layers, MemberOf, Members, TagFilters and ScreenLayouts start as
        /// empty lists. Triggers, Feeds, MediaFolders, ScreenFolders, TemplateDatasources and
        /// GlobalStates stay null until they are assigned.
        /// </summary>
        public Group(): base()
        {
            Users = new List<User>();
            Screens = new List<Screen>();
            Layers = new List<Layer>();      
            MemberOf = new List<Group>();
            Members = new List<Group>();
            TagFilters = new List<TagFilter>();
            ScreenLayouts = new List<ScreenLayout>();
        }

        /// <summary>
        /// This constructor chains to the parameterless one, so the same seven lists exist before
        /// Id is set.
        /// </summary>
        public Group(int id) : this()
        {
            Id = id;
        }
    }
}
