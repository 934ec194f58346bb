/*
 * Defines an automation resource as an on/off flag paired with a Criteria and a Policy, both
 * themselves resources.
 */
using System.ComponentModel.DataAnnotations.Schema;
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class Automation : Resource
    {
        #region public properties

        public bool IsActive { get; set; }
        public Criteria Criteria { get; set; }
        public Policy Policy { get; set; }
        #endregion
    }
}
