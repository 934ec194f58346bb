namespace AldeVel.Models
{
    /// <summary>
    /// These are the types of folder the users get to see in the tree and move around
    /// </summary>
    public enum FolderTypes
    {
        /// <summary>
        /// a normal folder with a path.
        /// </summary>
        Normal = 0,

        /// <summary>
        /// root folder of the system
        /// </summary>
        Root,

        /// <summary>
        /// root folder which represents a site
        /// </summary>
        SiteRoot,

        /// <summary>
        /// site private folder
        /// </summary>
        Private,

        /// <summary>
        /// common folder placed in root to hold access rights for other sites users
        /// </summary>
        Users,

        /// <summary>
        /// site user's private folder
        /// </summary>
        User,

        /// <summary>
        /// This folder contains access datasources.
        /// </summary>
        Datasource,

        /// <summary>
        /// Unknown
        /// </summary>
        Unknown,

        /// <summary>
        /// User's temp folder. Used for location based temporary content. 
        /// </summary>
        SiteTemp,

        /// <summary>
        /// Site users private folder, under Site/Private/Users.
        /// </summary>
        UserPrivate,

        /// <summary>
        /// This is the folder where new screens are received from.
        /// </summary>
        NewScreens,

        /// <summary>
        /// Site media library folder.
        /// </summary>
        SiteLibrary,

        /// <summary>
        /// Site content folder.
        /// </summary>
        SiteContent,

        /// <summary>
        /// Template category folder.
        /// </summary>
        TemplateCategory
    }
}
