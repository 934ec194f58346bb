/*
 * Holds a license feature as an int Id and a feature name; it has no base class, so Id is declared
 * here.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AldeVel.Models
{
    public class LicenseFeature
    {
        #region public properties
        public int Id { get; set; } 
        public string FeatureName { get; set; }
        #endregion

        #region public functions
        public LicenseFeature()
        {}
        #endregion
    }
}
