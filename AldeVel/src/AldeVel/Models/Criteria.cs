/*
 * Describes a criteria resource as an item type plus two free-form strings, a script and its
 * settings, with no parsing done here.
 */
using AldeVel.Models.Base;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AldeVel.Models
{
    public class Criteria : Resource
    {
        #region public properties

        public ResourceTypes ItemType { get; set; }
        public string CriteriaScript { get; set; }
        public string CriteriaSettings { get; set; }
        #endregion
    }
}
