using System;
using System.Diagnostics;
using System.Linq;
using System.IO;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// RestartService.exe and the Coordinator's restart and upgrade, with the stand-ins for sc and
    /// msiexec (stubs/windows-tools) on the PATH, recording into a folder of the test's own.
    /// </summary>
    [Collection("Service")]
    public class RestartServiceTests : IDisposable
    {
        /// <summary>
        /// windows-tools lies three folders above ServiceRun.Folder, under stubs.
        /// </summary>
        private static readonly string Tools = Path.GetFullPath(Path.Combine(ServiceRun.Folder, "..", "..", "..", "stubs", "windows-tools"));
        private readonly string _record = Path.Combine(Path.GetTempPath(), "sc-" + Guid.NewGuid());
        private readonly string _oldPath = Environment.GetEnvironmentVariable("PATH");

        public RestartServiceTests()
        {
            Environment.SetEnvironmentVariable("PATH", Tools + Path.PathSeparator + _oldPath);
            Environment.SetEnvironmentVariable("SC_STANDIN_DIR", _record);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PATH", _oldPath);
            // Setting the variable to null removes it from this process's environment.
            Environment.SetEnvironmentVariable("SC_STANDIN_DIR", null);
        }

        private string Calls => Wait.Read(Path.Combine(_record, "calls.log"));
        private string State => Wait.Read(Path.Combine(_record, "BelsaZa_10.service"));

        private static void Run(string arguments, string workingDirectory = null)
        {
            // The working directory defaults to the service folder, which is where the relative
            // "BelsaZa.exe" of the install test is resolved, as its BINPATH assertion shows.
            var process = Process.Start(new ProcessStartInfo("mono", Path.Combine(ServiceRun.Folder, "RestartService.exe") + " " + arguments)
            {
                WorkingDirectory = workingDirectory ?? ServiceRun.Folder, UseShellExecute = false
            });
            // A run that has not exited after 60000 ms fails the test; the process is left
            // running.
            Assert.True(process.WaitForExit(60000));
        }

        [Fact]
        public void InstallsStartsStopsRestartsAndUninstallsTheServiceThroughSc()
        {
            Run("/install BelsaZa.exe /nostart");
            Assert.Contains("BINPATH=" + Path.Combine(ServiceRun.Folder, "BelsaZa.exe"), State);
            Assert.Contains("FAILURE=reset= 0 actions= restart/60000", State);
            Assert.Contains("STATE=STOPPED", State);
            Run("/install BelsaZa.exe");
            // IndexOf finds the first "sc failure", written by the first install, so the search
            // covers only the second /install, which must not create the service again.
            Assert.DoesNotContain("sc create BelsaZa 10 binPath", Calls.Substring(Calls.IndexOf("sc failure")));

            Run("/start");
            Assert.Contains("STATE=RUNNING", State);
            Run("/restart");
            // Each calls.log line is cut past its first 20 characters, and lines of 20 or fewer
            // characters, such as the empty one after the last newline, drop out. The cut log must
            // end with a stop followed by a start.
            Assert.EndsWith("sc stop BelsaZa 10\nsc start BelsaZa 10\n", string.Concat(Calls.Split('\n').Select(l => l.Length > 20 ? l.Substring(20) + "\n" : "")));
            Run("/uninstall");
            Assert.Equal("", State);
            Assert.Contains("sc delete BelsaZa 10", Calls);
        }

        [Fact]
        public void UpgradeStopsTheServiceInstallsThePackageDeletesItAndStartsTheServiceAgain()
        {
            Run("/install BelsaZa.exe");
            var package = Path.Combine(_record, "new.msi");
            File.WriteAllText(package, "package");
            Run("/upgrade \"" + package + "\"");

            var upgrade = Calls.Substring(Calls.IndexOf("sc stop"));
            // The package holds the seven bytes of "package", hence size=7. The pattern expects
            // stop, query, msiexec and start in that order, with any lines between them.
            Assert.Matches("sc stop BelsaZa 10\n.*sc query BelsaZa 10\n.*msiexec install " + package + " size=7 md5=" + ServiceRun.Md5("package") + "\n.*sc start BelsaZa 10", upgrade);
            Assert.False(File.Exists(package));
            Assert.Contains("STATE=RUNNING", State);

            Run("/browse http://127.0.0.1:1/page");
            Wait.Until(() => Calls.Contains("browser http://127.0.0.1:1/page\n"), 20);
        }
    
        [Fact]
        public void NodeAndServerInstallerRunTheAppFromTheInstallFolderOnThePortGiven()
        {
            // The app tells the port it was given, answers /ready on it and ends after a few seconds.
            const string app = "require('fs').writeFileSync(__dirname + '/port.txt', String(process.env.PORT));\n" +
                "require('http').createServer((q, s) => s.end('ready')).listen(+process.env.PORT || 0);\nsetTimeout(() => process.exit(0), 3000);\n";
            // All three folders are created inside the service folder and deleted in finally, even
            // when an assertion fails.
            var folders = new[] { Path.Combine(ServiceRun.Folder, "tools", "node"), Path.Combine(ServiceRun.Folder, "tools", "serverinstallerservice"), Path.Combine(ServiceRun.Folder, "myapp") };
            try
            {
                foreach (var folder in folders) Directory.CreateDirectory(folder);
                File.Copy(Path.Combine(Tools, "node.exe"), Path.Combine(folders[0], "node.exe"), true);
                Process.Start("chmod", "+x " + Path.Combine(folders[0], "node.exe")).WaitForExit();
                File.WriteAllText(Path.Combine(folders[1], "index.js"), app);
                File.WriteAllText(Path.Combine(folders[2], "index.js"), app);

                // The app writes the PORT it was given into port.txt beside itself, so "3123" in
                // myapp shows that the port argument reached it as PORT.
                Run("/node myapp/index.js / 3123");
                Assert.Equal("3123", File.ReadAllText(Path.Combine(folders[2], "port.txt")));
                // Running from the temp folder shows that /serverinstaller finds
                // tools/serverinstallerservice from the service folder rather than the working
                // directory; 3005 is the port the test expects it to pass.
                Run("/serverinstaller", Path.GetTempPath());
                Assert.Equal("3005", File.ReadAllText(Path.Combine(folders[1], "port.txt")));
            }
            finally
            {
                foreach (var folder in folders) Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void UpgradeAndRestartEventsRunRestartServiceWithTheLatestVersionFromTheServer()
        {
            Run("/install BelsaZa.exe");
            using (var server = ServiceRun.FreshStandIn())
            using (ServiceRun.Start())
            {
                Wait.ForLog("Valvavel Sync is registered");
                var identifier = (string)server.Services[0]["Identifier"];
                server.Hub.Send(identifier, "AddServiceEvent", Newtonsoft.Json.Linq.JObject.Parse("{'EventType':'ServiceUpgrade'}"));
                Wait.ForLog("Could not find any matching version on server, will abort upgrade");
                // Api runs under the same lock that Sync exposes, so changing these collections
                // here cannot race a request thread reading them.
                lock (server.Sync)
                {
                    server.MediaBytes[900] = System.Text.Encoding.ASCII.GetBytes("package 10.9");
                    server.ServiceVersions.Add(Newtonsoft.Json.Linq.JObject.Parse(
                        "{'Type':'Sync','Version':'10.9.0','Media':{'MediaUrl':'" + server.Root + "files/900'}}"));
                }
                server.Hub.Send(identifier, "AddServiceEvent", Newtonsoft.Json.Linq.JObject.Parse("{'EventType':'ServiceUpgrade'}"));
                Wait.Until(() => Calls.Contains("size=12") && Calls.EndsWith("sc start BelsaZa 10\n"));
                Assert.Contains("Upgrading Valvavel Sync to version 10.9.0", Wait.Read(ServiceRun.Log));
                // The downloaded package must be written under the temp folder of the service
                // folder with an .msi extension before msiexec gets it.
                Assert.Matches("msiexec install " + Path.Combine(ServiceRun.Folder, "temp") + ".*\\.msi size=12", Calls);

                // Only calls logged after this offset are searched, so the stop and start of the
                // upgrade above do not satisfy the restart check.
                var before = Calls.Length;
                server.Hub.Send(identifier, "AddServiceEvent", Newtonsoft.Json.Linq.JObject.Parse("{'EventType':'ServiceRestart'}"));
                Wait.Until(() => Calls.Substring(before).Contains("sc stop BelsaZa 10") && Calls.EndsWith("sc start BelsaZa 10\n"));
            }
        }
    }
}
