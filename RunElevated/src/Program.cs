using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace RunElevated
{
    class Program
    {
        #region Members

        /// <summary>
        /// if true, then we should wait for the process to exit
        /// </summary>
        static bool waitForExit = false;

        #endregion

        #region Methods

        static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();

                string fileName = args[0];

                if (args[0] == "/wait" )
                {
                    waitForExit = true;
                    fileName = args.Length > 1 ? args[1] : "";
                }

                FileInfo fileInfo = null;

                if (!Path.IsPathRooted(fileName))
                {
                    // A relative path resolves against the launcher's own folder, not the current
                    // directory; CodeBase is a URI, so LocalPath turns it into a file path.
                    fileInfo = new FileInfo(Path.Combine(Path.GetDirectoryName((new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath)), fileName));
                }
                else
                {
                    fileInfo = new FileInfo(fileName);
                }
                // A missing target is skipped silently and the exit code is still 0.
                if (fileInfo.Exists)
                {
                    startInfo.FileName = fileInfo.FullName;
                    startInfo.Arguments = GetArguments(args);
                    startInfo.Verb = "runas"; // this will cause the system to elevate to admin privileges.
                    Process process = new Process();
                    process.StartInfo = startInfo;
                    process.Start(); // this will start the process ELEVATED
                    // wait for exit
                    if (waitForExit)
                    {
                        // Waits at most 120000 ms (two minutes); after that the launcher exits
                        // anyway and leaves the target running.
                        process.WaitForExit(120000);
                    }
                }
            }
            Environment.Exit(0);
        }

        static string GetArguments(string[] args)
        {
            string arguments = "";
            int firstArgument = 1;
            if (waitForExit)
            {
                firstArgument++;
            }
            // Arguments after the target path (index 1, or 2 when "/wait" was given) are joined
            // with single spaces and a leading space, each quoted (inner quotes and the
            // backslashes before them escaped), so each reaches the target as it was given.
            for (int x = firstArgument; x < args.Length; x++)
            {
                arguments += " \"" + Regex.Replace(Regex.Replace(args[x], @"(\\*)""", @"$1$1\"""), @"(\\+)$", "$1$1") + "\"";
            }
            return arguments;
        }


        #endregion
    }
}
