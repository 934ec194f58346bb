/*
 * Stores a boolean Value alongside an IsActive flag on the group resource base; only IsActive is
 * marked Patchable.
 */
using AldeVel.Attributes;
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class GlobalState : GroupResource
    {
        [Patchable]
        public bool IsActive { get; set; }
        public bool Value { get; set; }

        public GlobalState(){}

        public GlobalState(int id)
        {
            Id = id;
        }
    }
}
