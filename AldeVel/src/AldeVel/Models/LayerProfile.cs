/*
 * Names a layer profile, gives its profile type and says whether it is the master one. Besides the
 * empty and id-only constructors, a four-argument constructor sets every property at once.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class LayerProfile : Entity
    {
        public string Name { get; set; }
        public bool IsMaster { get; set; }
        public LayerProfileTypes ProfileType { get; set; }

        #region public functions
        public LayerProfile()
		{}

        public LayerProfile(int id)
        {
            Id = id;
        }

        public LayerProfile(int id, string name, LayerProfileTypes profileType, bool isMaster)
        {
            Id = id;
            Name = name;
            ProfileType = profileType;
            IsMaster = isMaster;
        }
        #endregion
    }
}
