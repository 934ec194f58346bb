/*
 * Models a data source resource: its module, sync frequency, active flag, settings, media folder
 * and feed, plus the user, service and plugin it works through and credentials such as a password
 * and refresh token. Patchable and Changable mark properties, but attributes do nothing on their
 * own and take effect only where other code reads them.
 */
using AldeVel.Attributes;
using AldeVel.Models.Base;
using AldeVel.Models.Feeds;
using AldeVel.Models.Settings;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace AldeVel.Models
{
    public class DataSource : Resource
    {
        #region public properties

        public string Module { get; set; }
        [Patchable]
        public TimeSpan SynchFrequency { get; set; }
        [Patchable] 
        public bool IsActive { get; set; }
        public bool UpdateOnlySettingsMode { get; set; }
        public BaseSettings Settings { get; set; }
        public MediaFolder MediaLibraryFolder { get; set; }
        public Feed Feed { get; set; }

        [Changable]
        public User User { get; set; }

        [Patchable]
        public string UserPassword { get; set; }
        [Patchable]
        public string RefreshToken { get; set; }
        [Patchable]
        public InputDataTypes DataType { get; set; }

        [Changable]
        public Service Service { get; set; }
	    public ServicePlugin Plugin { get; set; }
        public string TargetEmail { get; set; }
        #endregion

        public DataSource()
        {}

        /// <summary>
        /// The id-only and id-and-name constructors leave every other property at its default: null
        /// for references, zero for SynchFrequency and false for the flags.
        /// </summary>
        public DataSource(int id)
        {
            Id = id;
        }

        public DataSource(int id, string name)
        {
            Id = id;
            Name = name;
        }
    }
}
