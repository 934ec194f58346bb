/*
 * Starts and stops a service host. Start registers a plugin assembly resolver and a crash handler,
 * rebuilds the log4net setup, and optionally enables Application Insights. It then builds
 * serverConnections, whose first entry is the core connection: in-process when a core role exists,
 * otherwise a remote connection followed by one connection per configured service account. The
 * content manager, the roles and one Coordinator per connection are then started in that order,
 * using that shared list. Stop clears run and shuts down coordinators, connections, roles and the
 * content manager; the microservice helpers manage Windows services found under the running
 * folder.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Valvavel.Contracts.Server;
using SolreVan.Core;
using SolreVan.Telemetry;
using Valvavel.Server.Configuration;
using Valvavel.Server.Managers;
using Valvavel.Server.MediaStorage;
using Valvavel.Utils.Client;
using Valvavel.Utils.Tools;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using Microsoft.ApplicationInsights.Extensibility;

namespace Valvavel.Server.Core
{
    public class Server
    {
        /// <summary>
        /// Cleared by Stop. Start checks it before creating coordinators, and the microservice
        /// start thread checks it before each folder, so a stop prevents further starts.
        /// </summary>
        private bool run = true;
        /// <summary>
        /// Static, and fetched again at the end of InitLogger so that later messages go through the
        /// freshly written configuration.
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(Server));

        public static bool ServiceStatus = true;

        /// <summary>
        /// Index 0 is always the core connection added by SetupCoreConnection; ContentManager.Init
        /// and StartCoreConnection rely on that position. Any service-account connections are
        /// appended after it.
        /// </summary>
        List<IServerConnection> serverConnections;

        public void Start()
        {
            AppDomainSetup s = new AppDomainSetup();
            // Both handlers are registered before InitLogger so that plugin assemblies can be
            // resolved and crashes are caught during the rest of startup.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            InitLogger();

            // The result is not checked, so an old framework only produces an error log entry and
            // startup continues.
            CheckDotNetVersion();

            // Raises ServicePointManager's per-host limit on concurrent outbound HTTP connections
            // to 100.
            ServicePointManager.DefaultConnectionLimit = 100;

            // Telemetry is enabled only when a non-empty key is configured. The key is set both on
            // the global TelemetryConfiguration and on the AppInsights helper.
            if (!string.IsNullOrEmpty(ServerConfiguration.Instance.ServerSettings.ApplicationInsightsInstrumentationKey))
            {
                log.Info($"Service will use application insights with instrumentation key {ServerConfiguration.Instance.ServerSettings.ApplicationInsightsInstrumentationKey}");
                TelemetryConfiguration.Active.InstrumentationKey = ServerConfiguration.Instance.ServerSettings.ApplicationInsightsInstrumentationKey;
                AppInsights.SetupTelemetry(ServerConfiguration.Instance.ServerSettings.ApplicationInsightsInstrumentationKey);
            }

            // Must run before SetupCoreConnection and the cleanup choice below, because both read
            // CoreRole.
            RoleManager.Instance.Init();

            serverConnections = new List<IServerConnection>();

            SetupCoreConnection();

            // Without a core role this stays RemoveFilesNotUsedByPlayer. With a core role, a
            // storage type of exactly "azure" selects RemoveOldMediaFiles and anything else
            // selects None. The comparison is case-sensitive, so "Azure" gives None.
            CleanupActions cleanupActions = CleanupActions.RemoveFilesNotUsedByPlayer;

            if (RoleManager.Instance.CoreRole != null)
            {
                if (ServerConfiguration.Instance.StorageSettings.MediaStorageType == "azure")
                {
                    cleanupActions = CleanupActions.RemoveOldMediaFiles;
                }
                else
                {
                    cleanupActions = CleanupActions.None;
                }
            }

            if (RoleManager.Instance.ConversionRole != null)
            {
                // The content manager is bound to the core connection at index 0.
                ContentManager.Init(serverConnections[0], MediaStorageFactory.MediaStorage, RoleManager.Instance.ConversionRole, cleanupActions);
                ContentManager.Instance.Start();
            }

            if (RoleManager.Instance.CoreRole == null)
            {
                // Only the remote connection needs starting here; this call also appends the
                // service-account connections, so it must run before RoleManager.Start and the
                // coordinator loop see the list.
                StartCoreConnection();
            }

            RoleManager.Instance.Start(serverConnections);

            if (run)
            {
                // Gives coordinators the ids "0", "1", ... in list order, so the core connection's
                // coordinator is always "0".
                int i = 0;
                foreach (IServerConnection serverConnection in serverConnections)
                {
                    Coordinator coordinator = Coordinator.CreateCoordinator();
                    coordinator.Init(
                        serverConnection,
                        ServerConfiguration.Instance,
                        RoleManager.Instance.InputRole,
                        RoleManager.Instance.OutputRole,
                        RoleManager.Instance.CoreRole);
                    coordinator.Start((i++).ToString());
                }

                if (RoleManager.Instance.CoreRole != null)
                {
                    VerifyDatabaseVersion();
                }
            }
        }

        /// <summary>
        /// Logs the exception and reports it to Application Insights when telemetry is enabled. It
        /// then writes an event log entry and ends the process with exit code 0. Logging is wrapped
        /// in try so that a failure there still reaches the exit.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // The cast throws if ExceptionObject is not an Exception; the catch below turns
                // that into the fallback message.
                log.Error("Unhandled exception: " + (Exception)e.ExceptionObject);
                if (e.ExceptionObject != null && AppInsights.TelemetryEnabled)
                {
                    AppInsights.AI.TrackException((Exception)e.ExceptionObject);
                }

            }
            catch (Exception ex)
            {
                log.Error("Got unhandled exception but failed to log it with error:" + ex);
            }

            EventLog.WriteEntry("Valvavel Sync 10", "Unhandled exception", EventLogEntryType.Error);
            Environment.Exit(0);
        }

        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Plugins are looked up in a "plugins" folder beside the executing assembly, not
            // beside the calling assembly.
            string assemblyDir = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "plugins");
            string[] name = args.Name.Split(new char[] { ',' });
            if (name.Length > 0)
            {
                string path = Path.Combine(assemblyDir, name[0] + ".dll");
                FileInfo f = new FileInfo(path);
                if (f.Exists)
                {
                    return System.Reflection.Assembly.LoadFrom(path);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Adds exactly one connection, which becomes index 0: an in-process connection wrapping
        /// the core role, or a remote ServerConnection that is started later by
        /// StartCoreConnection.
        /// </summary>
        private void SetupCoreConnection()
        {
            if (RoleManager.Instance.CoreRole != null)
            {
                serverConnections.Add(new InternalServerConnection(RoleManager.Instance.CoreRole));
            }
            else
            {
                serverConnections.Add(new ServerConnection("ServerConnection"));
            }
        }

        private void StartCoreConnection()
        {
            string url = ServerConfiguration.Instance.ServerConnectionSettings.Protocol + "://" +
                ServerConfiguration.Instance.ServerConnectionSettings.Host + ":" +
                ServerConfiguration.Instance.ServerConnectionSettings.Port;

            log.Info("Connecting to remote server at \"" + url + "\"");

            serverConnections[0].Start(ServerConfiguration.Instance.ServerSettings.Identifier,
                url,
                ServerConfiguration.Instance.ServerConnectionSettings.UserName,
                ServerConfiguration.Instance.ServerConnectionSettings.Password);

            // ServiceAccounts holds a JSON array of ServiceAccount objects. Each entry gets its
            // own ServerConnection, appended to the shared list and started with that account's
            // URL and credentials.
            if (!string.IsNullOrEmpty(ServerConfiguration.Instance.ServerConnectionSettings.ServiceAccounts))
            {
                bool save = false;
                var sas = JsonConvert.DeserializeObject<List<ServiceAccount>>(ServerConfiguration.Instance.ServerConnectionSettings.ServiceAccounts);

                foreach (var sa in sas)
                {
                    // Accounts without an identifier receive a new GUID, and the flag below
                    // persists it so the same identifier is reused on the next start.
                    if (string.IsNullOrEmpty(sa.Identifier))
                    {
                        sa.Identifier = Guid.NewGuid().ToString();
                        save = true;
                    }
                    ServerConnection c = new ServerConnection("ServiceConnection");
                    serverConnections.Add(c);
                    c.Start(sa.Identifier, sa.Url, sa.UserName, sa.Password);
                }

                if (save)
                {
                    // The configuration is rewritten only when at least one identifier was
                    // generated.
                    ServerConfiguration.Instance.ServerConnectionSettings.ServiceAccounts = JsonConvert.SerializeObject(sas);
                    ServerConfiguration.Instance.Save();
                }
            }
        }

        private void StopCoreConnection()
        {
            // Stops every connection in the list, including the in-process core connection and any
            // service-account connections.
            serverConnections.ForEach(a => a.Stop());
        }

        private void VerifyDatabaseVersion()
        {
        }
        
        public void Stop()
        {
            log.Info("Stopping service...");
            // Cleared first, so a running microservice start thread and the coordinator check in
            // Start see the stop as early as possible.
            run = false;
            // Coordinators are stopped before the connections they were initialised with.
            Coordinator.StopAll();
            StopCoreConnection();

            // The checks allow Stop to be called even when Start failed before these singletons
            // were set up.
            if (RoleManager.Instance != null)
            {
                RoleManager.Instance.Stop();
            }

            if (ContentManager.Instance != null)
            {
                ContentManager.Instance.Stop();
            }

            // Any failure writing the event log entry is ignored so that Stop always completes.
            try
            {
                EventLog.WriteEntry("Valvavel Sync 10", "Valvavel Sync 10 stopped");
            }
            catch { }
        }
        
        /// <summary>
        /// Runs on a separate thread and returns at once, so the caller does not wait for services
        /// to stop. Only exceptions raised before the thread starts reach the catch below.
        /// </summary>
        private void StopMicroservices()
        {
            try
            {
                DirectoryInfo microservicesFolder = new DirectoryInfo(Path.Combine(ServerConfiguration.Instance.StorageSettings
                    .GetFolder(FOLDERS.Running).FullName,
                    "microservices"));


                if (!microservicesFolder.Exists)
                {
                    log.Error("Cannot find microservices folder!");
                    return;
                }

                Thread service = new Thread(() =>
                {
                    var services = microservicesFolder.GetDirectories();
                    foreach (var serviceFolder in services)
                    {
                        FileInfo fi = new FileInfo(Path.Combine(serviceFolder.FullName, "package.json"));
                        if (fi.Exists)
                        {
                            dynamic jpackage = JObject.Parse(File.ReadAllText(fi.FullName));
                            // The Windows service name is derived from the package description:
                            // lower-cased, spaces removed, ".exe" appended. For example, "Media
                            // Worker" becomes "mediaworker.exe". A package.json without a
                            // description makes this line throw inside the thread.
                            string name = ((string)jpackage.description).ToLower().Replace(" ", "") + ".exe";
                            if (ServiceTools.ServiceInstalled(name))
                            {
                                ServiceTools.StopService(name);

                            }
                        }
                    }
                });
                service.Start();
            }
            catch (Exception ex)
            {
                log.Warn("Failed to stop microservices with error " + ex);
            }
        }

        /// <summary>
        /// For each microservice folder whose derived service is installed, runs "npm install" when
        /// package.json has changed since the last recorded install, then starts the service. This
        /// runs on a separate thread, so Start-up of the caller is not blocked by npm.
        /// </summary>
        private void StartMicroservices()
        {
            try
            {
                DirectoryInfo microservicesFolder = new DirectoryInfo(Path.Combine(ServerConfiguration.Instance.StorageSettings
                    .GetFolder(FOLDERS.Running).FullName,
                    "microservices"));


                if (!microservicesFolder.Exists)
                {
                    log.Error("Cannot find microservices folder!");
                    return;
                }

                Thread service = new Thread(() =>
                {
                    var services = microservicesFolder.GetDirectories();
                    foreach (var serviceFolder in services)
                    {
                        if (!run)
                        {
                            return;
                        }

                        FileInfo fi = new FileInfo(Path.Combine(serviceFolder.FullName, "package.json"));
                        if (fi.Exists)
                        {
                            dynamic jpackage = JObject.Parse(File.ReadAllText(fi.FullName));
                            string name = ((string)jpackage.description).ToLower().Replace(" ", "") + ".exe";
                            if (ServiceTools.ServiceInstalled(name))
                            {

                                // The last write time of package.json acts as the change marker.
                                // The value recorded in ms-update.cache after the previous install
                                // is compared against it.
                                DateTime lastWriteNodeModules = fi.LastWriteTimeUtc;
                                FileInfo npmCacheFile = new FileInfo(Path.Combine(serviceFolder.FullName, "ms-update.cache"));
                                // A missing or unreadable cache leaves MinValue, which never
                                // matches a real file time, so npm install runs.
                                DateTime lastWriteNodeModulesCache = DateTime.MinValue;
                                if (npmCacheFile.Exists)
                                {
                                    try
                                    {
                                        lastWriteNodeModulesCache = JsonConvert.DeserializeObject<DateTime>(File.ReadAllText(npmCacheFile.FullName));
                                    }
                                    catch (Exception ex2)
                                    {
                                        log.Warn("Failed to parse " + npmCacheFile.FullName + " with error " + ex2);
                                    }
                                }
                                // Inequality rather than a later-than check, so any change to the
                                // timestamp, including an older one, triggers a reinstall.
                                if (lastWriteNodeModules != lastWriteNodeModulesCache)
                                {
                                    log.Info("Need to update node_modules for microservice " + serviceFolder.Name);
                                    FileInfo npm = new FileInfo(Path.Combine(ServerConfiguration.Instance.StorageSettings
                                                .GetFolder(FOLDERS.Tools).FullName, "node", "npm.cmd"));
                                    if (!npm.Exists)
                                    {
                                        log.Warn("NPM does not exist, cannot update microservices!");
                                    }
                                    else
                                    {
                                        Process p = new Process();
                                        ProcessStartInfo startInfo = new ProcessStartInfo();
                                        startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                                        startInfo.FileName = npm.FullName;
                                        // --prefix together with the working directory makes npm
                                        // install into this microservice folder's own
                                        // node_modules.
                                        startInfo.Arguments = $" --prefix \"{serviceFolder.FullName}\" install";
                                        startInfo.WorkingDirectory = serviceFolder.FullName;
                                        p.StartInfo = startInfo;
                                        p.Start();
                                        // Waits at most 600000 ms, that is 10 minutes, for npm to
                                        // finish.
                                        p.WaitForExit(600000);
                                        if (p.ExitCode != 0)
                                        {
                                            log.Warn("Failed to run npm for microservice " + serviceFolder.Name);
                                        }
                                        // The timestamp is recorded even when npm exits with a
                                        // non-zero code, so the install is not retried until
                                        // package.json changes again.
                                        File.WriteAllText(npmCacheFile.FullName, JsonConvert.SerializeObject(lastWriteNodeModules));
                                    }
                                }

                                // Starts the service whether or not an install ran or succeeded.
                                ServiceTools.StartService(name, null);
                            }
                        }
                    }
                });
                service.Start();
            }
            catch (Exception ex)
            {
                log.Warn("Failed to start microservices with error " + ex);
            }
        }

        /// <summary>
        /// Archives the previous log folder by renaming it with a local yyyyMMddHHmmss suffix and
        /// creates an empty folder in its place. It then fills the embedded log4net template and
        /// writes it to log.config in that folder before configuring log4net from it. Any failure
        /// while cleaning up or archiving is ignored.
        /// </summary>
        public static void InitLogger()
        {
            FileInfo logConfFile = null;
            DirectoryInfo logFolder = null;

            logFolder = ServerConfiguration.Instance.StorageSettings.GetFolder(FOLDERS.Log);

            if (logFolder.Exists)
            {
                try
                {
                    // Delete old logs files from other systems
                    var ldirs = logFolder.Parent.EnumerateDirectories().Where(a => a.Name.StartsWith("logs_"));
                    // Archived folders produced below are removed on a later start only if their
                    // names begin with "logs_".
                    foreach (var ldir in ldirs)
                    {
                        ldir.Delete(true);
                    }

                    Directory.Move(logFolder.FullName, logFolder.FullName + "_" + DateTime.Now.ToString("yyyyMMddHHmmss"));
                    // The DirectoryInfo still refers to the original path after the move, so this
                    // recreates an empty folder there.
                    logFolder.Create();
                }
                catch { }
            }
            else
            {
                logFolder.Create();
            }

            logConfFile = new FileInfo(Path.Combine(logFolder.FullName, "log.config"));

            // Delete the log conf file if it still exists...
            if (logConfFile.Exists)
                logConfFile.Delete();

            // The template contains placeholders that are replaced below: the log directory, and
            // the levels for the main, measure and NHibernate loggers.
            string log_config = SolreVan.Properties.Resources.log;

            log_config = log_config.Replace("[LOG_DIR]", logFolder.FullName);
            log_config = log_config.Replace("[MEASURE_LOG_LEVEL]", "DEBUG");
            // The configured level is inserted verbatim; only the main level comes from settings,
            // while the measure and NHibernate levels are fixed at DEBUG and WARN.
            log_config = log_config.Replace("[LOG_LEVEL]", ServerConfiguration.Instance.ServerSettings.LogLevel);
            log_config = log_config.Replace("[NHIBERNATE_LOG_LEVEL]", "WARN");

            try
            {
                EventLog.WriteEntry("Valvavel Sync 10", "Valvavel Sync 10 started and logging initiated to: " + logFolder.FullName);
            }
            catch
            {
            }

            // The file must be fully written and closed before XmlConfigurator reads it on the
            // next line.
            FileStream fs = logConfFile.Create();
            StreamWriter sw = new StreamWriter(fs);
            sw.Write(log_config);
            sw.Close();
            fs.Close();

            log4net.Config.XmlConfigurator.Configure(logConfFile);
            log = log4net.LogManager.GetLogger(typeof(Server));
            log.Info("Logger initialized and started with Log level: " + ServerConfiguration.Instance.ServerSettings.LogLevel);
        }


        /// <summary>
        /// Uses the last subkey name returned under the NDP registry key. The leading character is
        /// stripped and the rest parsed with en-US rules, so "v3.5" gives 3.5 regardless of machine
        /// locale. The "SP" value defaults to 0 when absent. It returns false only below 3.5, or at
        /// 3.5 without SP1. Any exception, such as a missing key or a name like "v4.0.30319" that
        /// does not parse as a number, yields true.
        /// </summary>
        private bool CheckDotNetVersion()
        {
            try
            {
                //HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP
                RegistryKey tmRsk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP");
                string[] strSubKeyNames = tmRsk.GetSubKeyNames();
                double dotNetVersion = Convert.ToDouble(strSubKeyNames[strSubKeyNames.Length - 1].Remove(0, 1), CultureInfo.GetCultureInfo("en-US").NumberFormat);
                int servicePack = Convert.ToInt32(tmRsk.OpenSubKey(strSubKeyNames[strSubKeyNames.Length - 1]).GetValue("SP",
                0).ToString());


                if (dotNetVersion < 3.5 || (dotNetVersion == 3.5 && servicePack < 1))
                {
                    log.Error("This application requires .NET 3.5 SP1. You currently have .NET " + dotNetVersion + " with SP" + servicePack + " installed. " +
                        "Please upgrade before starting Valvavel Sync 10.");
                    return false;
                }
            }
            catch
            {
            }

            return true;
        }
    }
}
