/*
 * Abstract Resource that adds a list of groups, marked Updatable.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using AldeVel.Attributes;
using AldeVel.Models.Base;

namespace AldeVel.Models.Base
{
    public abstract class GroupResource : Resource
    {
        [Updatable]
        public List<Group> Groups { get; set; }
    }
}
