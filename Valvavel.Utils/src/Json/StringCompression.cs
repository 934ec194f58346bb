using System.IO;
using System.IO.Compression;
using System.Text;

namespace Valvavel.Utils.Json
{
    /// <summary>
    /// Text goes through UTF-8, then raw Deflate with no gzip or zlib header, then Base64.
    /// Decompress reads only that same chain, so both methods must change together.
    /// </summary>
    public class StringCompression
    {
        public static string Compress(string uncompressedString)
        {
            byte[] compressedBytes;

            // A null input throws ArgumentNullException when Encoding.UTF8.GetBytes runs.
            using (var uncompressedStream = new MemoryStream(Encoding.UTF8.GetBytes(uncompressedString)))
            {
                using (var compressedStream = new MemoryStream())
                {
                    // setting the leaveOpen parameter to true to ensure that compressedStream will not be closed when compressorStream is disposed
                    // this allows compressorStream to close and flush its buffers to compressedStream and guarantees that compressedStream.ToArray() can be called afterward
                    // although MSDN documentation states that ToArray() can be called on a closed MemoryStream, I don't want to rely on that very odd behavior should it ever change
                    using (var compressorStream = new DeflateStream(compressedStream, CompressionLevel.Fastest, true))
                    {
                        uncompressedStream.CopyTo(compressorStream);
                    }

                    // call compressedStream.ToArray() after the enclosing DeflateStream has closed and flushed its buffer to compressedStream
                    compressedBytes = compressedStream.ToArray();
                }
            }

            // now, change representation from bytes to base64 for string it in its final destination
            return System.Convert.ToBase64String(compressedBytes);
            // This function cannot return null
        }

        //Decompress a string message (UTF8 encoding supported).  This only supports compression in base64.
        public static string Decompress(string compressedString)
        {
            byte[] decompressedBytes;

            // Input that is not valid Base64 throws FormatException here, and bytes that are not
            // raw Deflate throw while being read below.
            using (var compressedStream = new MemoryStream(System.Convert.FromBase64String(compressedString)))
            {
                using (var decompressorStream = new DeflateStream(compressedStream, CompressionMode.Decompress))
                {
                    using (var decompressedStream = new MemoryStream())
                    {
                        decompressorStream.CopyTo(decompressedStream);
                        decompressedBytes = decompressedStream.ToArray();
                    }
                }
            }

            // The bytes are decoded as UTF-8 to match Compress; text written with another encoding
            // would come back garbled.
            return Encoding.UTF8.GetString(decompressedBytes);
            // This function cannot return null
        }
    }
}
