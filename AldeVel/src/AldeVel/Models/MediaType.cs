/*
 * Describes one kind of media by name, description and code, with its allowed extensions and a
 * booking-module value. The constructor leaves MediaExtensions null.
 */
using System;
using System.Collections.Generic;

namespace AldeVel.Models
{
    public class MediaType : Base.Entity
    {
        #region Properties

        public String Name { get; set; }
        public string Description { get; set; }
        public List<MediaExtension> MediaExtensions { get; set; }
        public MediaBookingModules MediaBookingModule { get; set; }

        public string MediaCode { get; set; }

        #endregion

        #region Constructor

        public MediaType()
        {
        }

        #endregion

    }
}
