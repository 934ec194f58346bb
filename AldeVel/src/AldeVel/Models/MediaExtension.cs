/*
 * Stores a media file extension with a display name as an entity. The two-argument constructor
 * sets both values, and the empty one leaves both null.
 */
using System;

namespace AldeVel.Models
{
    public class MediaExtension : Base.Entity
    {

        #region Properties

        public String Name { get; set; }
        public string Extension { get; set; }

        #endregion

        #region Contructor

        public MediaExtension()
        { }

        public MediaExtension(String name, string extension)
        {
            this.Name = name;
            this.Extension = extension;
        }

        #endregion
    }
}
