/*
 * Describes a policy resource as a script string and a settings string, both stored unparsed.
 */
using System.ComponentModel.DataAnnotations.Schema;
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class Policy : Resource
    {
        #region public properties

        public string PolicyScript { get; set; }


        public string PolicySettings { get; set; }
        #endregion
    }
}
