/*
 * Serves as the abstract base for site, player and user profiles. It adds a default flag, a
 * settings object and a resource type to Resource.
 */
using AldeVel.Models.Settings;
using AldeVel.Models.Base;
using System;

namespace AldeVel.Models.Profiles
{

    public abstract class BaseProfile : AldeVel.Models.Base.Resource
    {
        public bool IsDefault { get; set; }
        public BaseSettings Settings { set; get; }
        public ResourceTypes ItemType { set; get; }

        public BaseProfile()
        {

        }
        /// <summary>
        /// The full constructor calls no base constructor explicitly, so the parameterless base one
        /// runs first; it then fills the inherited Id, Name and Description and this class's own
        /// fields.
        /// </summary>
        public BaseProfile(Int32 id, String name, String description, ResourceTypes itemType, Boolean isDefault, BaseSettings settings)
        {
            this.Id = id;
            this.Name = name;
            this.Description = description;
            this.IsDefault = isDefault;
            this.ItemType = itemType;
            this.Settings = settings;
        }
    }
}
