/*
 * Concrete Resource for stored content. It adds a byte size, a media type, a data-source flag and
 * the folder type.
 */
using AldeVel.Models.Base;

namespace AldeVel.Models.Base
{
    public class Content : Resource
    {
        /// <summary>
        /// size in bytes
        /// </summary>
        public long Size { get; set; }

        public MediaTypes MediaType { get; set; }

        public bool IsDataSource { get; set; }

        public FolderTypes FolderType { get; set; }
    }
}
