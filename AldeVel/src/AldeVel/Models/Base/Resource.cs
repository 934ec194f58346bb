using AldeVel.Attributes;
using AldeVel.Models;
using AldeVel.Models.Base;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace AldeVel.Models.Base
{
    /// <summary>
    /// Common fields for named resources. Patchable marks the fields that can be changed one by
    /// one. MaxLength gives each string field its size limit.
    /// </summary>
    public abstract class Resource : Entity, IAuditable
    {
        [Patchable]
        [MaxLength(1000)]
        public string Name { get; set; }

        [Patchable]
        [MaxLength(2000)]
        public string Description { get; set; }

        [Patchable]
        [MaxLength(5000)]
        public string Tags { get; set; }

        /// <summary>
        /// Allows at most 8 characters.
        /// </summary>
        [Patchable]
        [MaxLength(8)]
        public string ColorTag { get; set; }

        [MaxLength(64)]
        public string Identifier { get; set; }

        /// <summary>
        /// unique identifier of the site that owns this resource. This site cannot be removed from the system.
        /// </summary>
        [MaxLength(64)]
        public string OwnerSiteIdentifier { get; set; }

        [MaxLength(256)]
        public string OwnerSiteName { get; set; }

        /// <summary>
        /// CreatedDate and ModifiedDate are DateTimeOffset here, while LogEvent uses DateTime.
        /// </summary>
        public DateTimeOffset CreatedDate { get; set; }

        [MaxLength(128)]
        public string CreateUser { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }

        [MaxLength(128)]
        public string ModifiedUser { get; set; }

        public string ThumbnailUrl { get; set; }

        [Patchable]
        public bool IsHidden { get; set; }

        [Patchable]
        public bool IsLocked { get; set; }

        /// <summary>
        /// This is used to identify the Url for importing, syncing for cloud resources (eg: Google Docs)
        /// </summary>
        [MaxLength(128)]
        public string SyncUrl { get; set; }

        /// <summary>
        /// This is used to identify resource in Google drive for Google docs, sheets etc).
        /// </summary>
        [MaxLength(64)]
        public string SyncIdentifier { get; set; }

        [Patchable]
        public bool IsPublic { get; set; }

        /// <summary>
        /// Properties collection, whee new properties by plugins can be extended.
        /// These are stored as key-value pairs inside a single db column.
        /// </summary>
        public IDictionary<string, object> Properties { get; set; }

        /// <summary>
        /// Events on creation and modification of the object
        /// </summary>
        public List<LogEvent> Events { get; set; }
    }

    /// <summary>
    /// One audit record for a resource, with who made the change, from which address and on which
    /// server.
    /// </summary>
    public class LogEvent
    {
        public int Id { get; set; }
        public DateTime CreatedDate { get; set; }
 
        public string ResourceIdentifier { get; set; }

        public string Message { get; set; }

        public string Server { get; set; }

        public string Username { get; set; }

        public string RemoteIpAddress { get; set; }

        public string AssumedUsername { get; set; }
    }
}
