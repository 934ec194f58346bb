/*
 * Declares a parameterless marker attribute with no members or data.
 */
using System;

namespace AldeVel.Attributes
{
    public class ChangableAttribute : Attribute
    {
        public ChangableAttribute()
        {
        }
    }
}
