namespace Valvavel.Shared.Models.Server.Media.In
{
    /// <summary>
    /// A model for setting the Checksum of a media file by its server identifier
    /// </summary>
    public class SetMd5ChecksumModel
    {
        /// <summary>
        /// Accepts any string; the format is not checked here.
        /// </summary>
        public string Checksum { get; set; }
    }
}
