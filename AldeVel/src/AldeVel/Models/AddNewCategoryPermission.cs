namespace AldeVel.Models
{
    /// <summary>
    /// Determines what kind of permission does the parent folder has for a new area.
    /// </summary>
    public enum AddNewCategoryPermission
    {
        /// <summary>
        /// Values are sequential here, unlike the 1, 2, 4 steps of FolderPermissionTypes.
        /// </summary>
        Read = 1,
        Write = 2,
        Modify = 3
    }
}
