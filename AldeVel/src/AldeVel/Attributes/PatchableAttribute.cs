using System;

namespace AldeVel.Attributes
{
    /// <summary>
    /// Marks a property that can be updated on its own. MappedName is null unless it is set.
    /// </summary>
    public class PatchableAttribute : Attribute
    {
        /// <summary>
        /// Optional targetName to change the name of the field being updated when building the update query.
        /// </summary>
        public string MappedName;
        public PatchableAttribute()
        {

        }
    }
}
