using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BelsaZa;
using PublisherStandIn;

namespace Backend.Tests
{
    /// <summary>
    /// Runs the service host in an application domain of its own, as a fresh process would, with
    /// the test output folder as the program folder.
    /// </summary>
    public sealed class ServiceRun : MarshalByRefObject, IDisposable
    {
        /// <summary>
        /// The test domain's base folder, which also becomes the ApplicationBase of each child
        /// domain, so both share config, logs and plugin files.
        /// </summary>
        public static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string Log = Path.Combine(Folder, "logs", "service.log");
        /// <summary>
        /// Set only inside the child domain by StartHost; the test domain reaches it through the
        /// proxy.
        /// </summary>
        private ValvavelServiceHost _host;

        public static ServiceRun Start()
        {
            // The Guid keeps domain names distinct across repeated starts; null evidence takes
            // that of the current domain.
            var domain = AppDomain.CreateDomain("service " + Guid.NewGuid(), null, new AppDomainSetup { ApplicationBase = Folder });
            // Because the class derives from MarshalByRefObject, this returns a transparent proxy,
            // so the StartHost call below runs the host inside the new domain.
            var run = (ServiceRun)domain.CreateInstanceAndUnwrap(typeof(ServiceRun).Assembly.FullName, typeof(ServiceRun).FullName);
            run.StartHost();
            return run;
        }

        private void StartHost()
        {
            _host = new ValvavelServiceHost();
            _host.CmdStart(new[] { "/c" });
        }

        /// <summary>
        /// Read through the proxy, so it reports the static status in the child domain, not the
        /// copy in the test domain.
        /// </summary>
        public bool ServiceStatus => SolreVan.Core.Server.ServiceStatus;

        public void Dispose()
        {
            _host.CmdStop();
        }

        /// <summary>
        /// A null lease keeps remoting from expiring the proxy during long waits in a test.
        /// </summary>
        public override object InitializeLifetimeService() => null;

        /// <summary>
        /// A clean program folder whose service.config points at a stand-in on a free port; with
        /// signIn, a login from the stand-in is stored as the sign-in wizard would; pluginSettings
        /// start the synchronized folder plugin's config.
        /// </summary>
        public static StandInServer FreshStandIn(bool signIn = true, string extraSettings = "", string pluginSettings = null)
        {
            // Removing leftovers from a previous run keeps earlier logs and settings from
            // satisfying this run's checks.
            foreach (var folder in new[] { "config", "logs" })
            {
                if (Directory.Exists(Path.Combine(Folder, folder))) Directory.Delete(Path.Combine(Folder, folder), true);
            }
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Directory.CreateDirectory(Path.Combine(Folder, "config"));
            File.WriteAllText(Path.Combine(Folder, "config", "service.config"), "{" +
                Setting("ServerConnection", "Host", "127.0.0.1") + "," + Setting("ServerConnection", "Port", port.ToString()) + "," +
                Setting("SecurityTokenServiceSettings", "Issuer", "http://127.0.0.1:" + port + "/") + extraSettings + "}");
            // Written only when settings are given; the braces are added here.
            if (pluginSettings != null) File.WriteAllText(Path.Combine(Folder, "config", "synchronizedFolder.config"), "{" + pluginSettings + "}");
            var server = new StandInServer(port);
            server.Start();
            if (signIn) Program.SignIn(port, "sync@example.com");
            return server;
        }

        /// <summary>A call to the stand-in's local routes, as a person makes it with curl.</summary>
        public static Newtonsoft.Json.Linq.JObject Admin(StandInServer server, string method, string route, object body)
        {
            using (var client = new WebClient())
            {
                var answer = client.UploadString(server.Root + "standin/" + route, method, body == null ? "" : Newtonsoft.Json.Linq.JObject.FromObject(body).ToString());
                // An empty reply becomes null instead of a parse error.
                return answer == "" ? null : Newtonsoft.Json.Linq.JObject.Parse(answer);
            }
        }

        /// <summary>The lowercase hex md5 of the text's UTF-8 bytes, as the service and sc record it.</summary>
        public static string Md5(string text)
        {
            // BitConverter gives dash-separated uppercase pairs, which are joined and lowercased
            // to match the recorded form.
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();
        }

        public static string Setting(string category, string name, string value)
        {
            // Keys have the form "Category#Name". For example, ("ServerConnection", "Port",
            // "5000") yields an entry keyed "ServerConnection#Port" whose Value is "5000".
            return $"\"{category}#{name}\": {{ \"Name\": \"{name}\", \"Category\": \"{category}\", \"Value\": \"{value}\" }}";
        }
    }

    internal static class Wait
    {
        /// <summary>
        /// Polls every 100 ms and throws a TimeoutException once the deadline passes while the
        /// condition still fails.
        /// </summary>
        public static void Until(Func<bool> condition, int seconds = 60)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!Holds(condition))
            {
                if (DateTime.UtcNow > end) throw new TimeoutException("Condition not met in " + seconds + " s");
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// An exception counts as "not yet", for example Single on a list that is still empty or a
        /// file that cannot be read yet.
        /// </summary>
        private static bool Holds(Func<bool> condition)
        {
            try { return condition(); }
            catch (Exception) { return false; }
        }

        public static string Read(string path)
        {
            // A missing file reads as empty, so a Contains check just fails and polling goes on.
            if (!File.Exists(path)) return "";
            // Sharing ReadWrite and Delete lets the log be read while the service still has it
            // open for writing.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream)) return reader.ReadToEnd();
        }

        /// <summary>
        /// Each poll rereads the whole log.
        /// </summary>
        public static void ForLog(string text, int seconds = 60) => Until(() => Read(ServiceRun.Log).Contains(text), seconds);
    }
}
