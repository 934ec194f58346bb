/*
 * Bundles one published media item: local file or directory, URL, source Media, web entry,
 * resulting media type and conversion entry. The constructor sets four of these; WebEntry stays
 * null and ResultingMediaType keeps the enum's zero value until assigned.
 */
using System.IO;
using LorvoDex.Server;
using AldeVel.Models;

namespace AldeVel.Server
{
    public class PublishedMedia
    {
        public FileSystemInfo LocalFile { get; set; }
        public string Url { get; set; }
        public Media Media { get; set; }
        public IWebEntry WebEntry { get; set; }
        public MediaTypes ResultingMediaType { get; set; }
        public IConversionEntry ConversionEntry { get; set; }

        public PublishedMedia(FileSystemInfo filePath, string url, Media media, IConversionEntry conversionEntry)
        {
            LocalFile = filePath;
            Media = media;
            Url = url;
            ConversionEntry = conversionEntry;
        }
    }
}
