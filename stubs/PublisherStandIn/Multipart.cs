// Part of the publisher stand-in: reads a multipart/form-data body (RFC 7578) into its parts.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace PublisherStandIn
{
    public class Multipart
    {
        public string Name;
        public string FileName;
        public byte[] Content;

        public static List<Multipart> Parse(byte[] body, string contentType)
        {
            var boundary = Regex.Match(contentType ?? "", "boundary=\"?([^\";]+)\"?").Groups[1].Value;
            var delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            var parts = new List<Multipart>();
            var start = IndexOf(body, delimiter, 0);
            while (start >= 0)
            {
                // Assumes CRLF directly after each delimiter; the transport padding RFC 2046
                // allows there is not skipped.
                var headerStart = start + delimiter.Length + 2;
                var next = IndexOf(body, delimiter, headerStart);
                if (next < 0) break;
                var headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), headerStart);
                var headers = Encoding.UTF8.GetString(body, headerStart, headerEnd - headerStart);
                var content = new byte[next - 2 - (headerEnd + 4)];
                Array.Copy(body, headerEnd + 4, content, 0, content.Length);
                var fileName = Regex.Match(headers, "filename=\"?([^\";\r\n]+)\"?");
                // Of a part's headers only name and filename are kept; Content-Type is dropped.
                parts.Add(new Multipart
                {
                    Name = Regex.Match(headers, "name=\"?([^\";\r\n]+)\"?").Groups[1].Value,
                    FileName = fileName.Success ? fileName.Groups[1].Value : null,
                    Content = content
                });
                start = next;
            }
            return parts;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (var i = from; i <= data.Length - pattern.Length; i++)
            {
                var j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) j++;
                if (j == pattern.Length) return i;
            }
            return -1;
        }
    }
}
