/*
 * Reports license counts for one license type, player type and screen type: total, used, free,
 * reserved and unlicensed counts plus a balance. The full constructor sets name, description and
 * most counts; Balance and UnlicensedCount stay zero.
 */
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class License : Resource
    {
        #region public properties
        public int TotalCount { get; set; }
        public int UsedCount { get; set; }
        public int FreeCount { get; set; }
        public int Balance { get; set; }
        public int UnlicensedCount { get; set; }
        public string LicenseType { get; set; }
        public string PlayerType { get; set; }
        public string ScreenType { get; set; }
        public int ReservedCount { get; set; }
        #endregion

        #region public functions
        public License()
        {}

        public License(string name, string description, int totalCount, int usedCount, int freeCount, string licenseType, string playerType, string screenType, int ReservedCount)
        {
            Name = name;
            Description = description;
            TotalCount = totalCount;
            UsedCount = usedCount;
            FreeCount = freeCount;
            LicenseType = licenseType;
            PlayerType = playerType;
            ScreenType = screenType;
            // The parameter shares the property's name, so this. is needed to assign the property
            // rather than the parameter to itself.
            this.ReservedCount = ReservedCount;
        }
        #endregion
    }
}
