/*
 * Permission levels valued as powers of two: None 0, Read 1, Write 2, Modify 4.
 */
namespace AldeVel.Models
{
    public enum FolderPermissionTypes
    {
        None = 0,
        Read = 1,
        Write = 2,
        Modify = 4
    }
}
