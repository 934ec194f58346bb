/*
 * Extends Device with a single User reference.
 */
using System.ComponentModel.DataAnnotations;
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class MobileApp : Device
    {
        #region public properties
        public User User { get; set; }
        #endregion
    }
}
