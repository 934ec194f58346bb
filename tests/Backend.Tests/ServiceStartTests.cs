using System;
using System.IO;
using System.Linq;
using System.Runtime.Caching;
using System.Threading;
using BelsaZa;
using SolreVan.Configuration;
using SolreVan.Managers;
using Xunit;

namespace Backend.Tests
{
    [Collection("Service")]
    public class ServiceStartTests
    {
        [Fact]
        public void ConsoleStartWithoutLoginWritesConfigLogsLoadsTheRoleAndWaitsUntilStopped()
        {
            var running = AppDomain.CurrentDomain.BaseDirectory;
            File.Delete(Path.Combine(running, "config", "tok.dat"));
            File.Delete(Path.Combine(running, "config", "service.config"));
            MemoryCache.Default.Remove("token");
            ServerConfiguration.Reload();

            var host = new ValvavelServiceHost();
            host.CmdStart(new[] { "/c" });
            var log = Path.Combine(running, "logs", "service.log");
            Wait.Until(() => Wait.Read(log).Contains("Will wait for connection to be ready before starting role: Input"));

            Assert.Contains("Logger initialized and started with Log level: INFO", Wait.Read(log));
            Assert.Contains("Failed to get new token. No refresh token exists", Wait.Read(log));
            Assert.Contains("\"Service#Identifier\"", File.ReadAllText(Path.Combine(running, "config", "service.config")));
            Assert.Equal("Input", RoleManager.Instance.Roles.Single().GetName());

            host.CmdStop();
            Wait.Until(() => Wait.Read(log).Contains("Stopping role:Input"));
        }
    }

    internal static class Wait
    {
        public static void Until(Func<bool> condition, int seconds = 30)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end) throw new TimeoutException("Condition not met in " + seconds + " s");
                Thread.Sleep(100);
            }
        }

        public static string Read(string path)
        {
            if (!File.Exists(path)) return "";
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream)) return reader.ReadToEnd();
        }
    }
}
