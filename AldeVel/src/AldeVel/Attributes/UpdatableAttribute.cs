/*
 * A marker attribute with no data; Device and GroupResource place it on Settings, MetaData and
 * Groups.
 */
using System;

namespace AldeVel.Attributes
{
    public class UpdatableAttribute : Attribute
    {
        public UpdatableAttribute()
        {
        }
    }
}
