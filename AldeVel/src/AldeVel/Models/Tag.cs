/*
 * Uses Resource's fields unchanged to name a tag.
 */
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class Tag : Resource 
    {
        public Tag() : base() 
        { 
        }
    }
}
