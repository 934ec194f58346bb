namespace AldeVel.Models
{
    /// <summary>
    /// Root user group is for all the sites
    /// </summary>
    public enum GroupTypes
    {
        /// <summary>
        /// Normal group
        /// </summary>
        Normal = 0,
        /// <summary>
        /// This is the only value defined other than Normal.
        /// </summary>
        PrivateUserGroup = 18,
    }
}
