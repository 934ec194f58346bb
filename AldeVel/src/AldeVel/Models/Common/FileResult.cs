using System.Collections.Generic;

namespace AldeVel.Models.Common
{
    /// <summary>
    /// The list of file names handed in together by one submitter.
    /// </summary>
    public class FileResult
    {
        public IEnumerable<string> FileNames { get; set; }

        public string Submitter { get; set; }
    }
}
