/*
 * Runs the service lifecycle. Start hooks process-wide handlers, rebuilds the log folder and
 * log4net configuration, and turns on telemetry when a key is configured. It then loads roles
 * through RoleManager, builds and connects the publisher service, and starts the roles and a
 * coordinator. Stop clears the volatile _run flag, then tears down coordinators, roles and the
 * publisher connection in that order, isolating each step so one failure does not end the
 * shutdown. Start, Stop and ConnectPublisherService all read _run; the coordinator gets
 * ConnectPublisherService as a callback, so a Stop during startup keeps the coordinator from
 * starting and turns later reconnect calls into no-ops.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using log4net;
using log4net.Config;
using Microsoft.ApplicationInsights.Extensibility;
using Nito.AsyncEx;
using SolreVan.Configuration;
using SolreVan.Managers;
using SolreVan.Telemetry;
using Valvavel.Utils.Configuration;
using QuataVel.Builders;
using QuataVel.Options;
using QuataVel.Services.Interfaces;

namespace SolreVan.Core
{
    public class Server
    {
        /// <summary>
        /// Volatile so the write in Stop is seen by Start and ConnectPublisherService even when
        /// they run on other threads.
        /// </summary>
        private volatile bool _run = true;
        /// <summary>
        /// Null until InitPublisherConnection builds it; ConnectPublisherService and
        /// StopCoreConnection both handle the null case.
        /// </summary>
        private IValvavelPublisherService _publisherService;
        private static ILog _log = LogManager.GetLogger(typeof(Server));
        /// <summary>
        /// Kept from InitPublisherConnection so every reconnect uses the same root for the realtime
        /// connection and its error messages.
        /// </summary>
        private string _serviceRootUrl;
        private static readonly TimeSpan CoordinatorStopTimeout = TimeSpan.FromSeconds(5);
        public static bool ServiceStatus = true;

        public void Start()
        {
            // Both handlers are attached before any other work, so a failed assembly load or a
            // crash anywhere later in startup already goes through them.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            // Logging is set up before the version check and telemetry, so their messages go to
            // the freshly configured log files.
            InitLogger();
            CheckDotNetVersion();
            // A process-wide setting that applies to connections opened after it, so it has to be
            // in place before the publisher service starts making HTTP calls.
            ServicePointManager.DefaultConnectionLimit = 100;
            // Telemetry is set up only when an instrumentation key is configured; a null or empty
            // key leaves it off.
            if (!String.IsNullOrEmpty(ServerConfiguration.Instance.ServerSettings.ApplicationInsightsInstrumentationKey))
            {
                _log.Info("Service will use application insights with instrumentation key " +
                          ServerConfiguration.Instance.ServerSettings.ApplicationInsightsInstrumentationKey);
                TelemetryConfiguration.Active.InstrumentationKey =
                    ServerConfiguration.Instance.ServerSettings.ApplicationInsightsInstrumentationKey;
                AppInsights.SetupTelemetry(ServerConfiguration.Instance.ServerSettings.ApplicationInsightsInstrumentationKey);
            }

            // Roles are loaded and initialized before any connection exists, so if the login
            // cannot be read they stay loaded but are never started.
            RoleManager.Instance.Init();

            // A false result means the publisher service could not be built; Start then returns
            // without starting roles or the coordinator.
            if (!InitPublisherConnection())
            {
                _log.Error("Valvavel Sync has no usable login and will stay idle. Run the Valvavel Sync Wizard, which restarts the service when it is done.");
                return;
            }

            // This call blocks while roles wait for the publisher connection to become ready, so
            // Stop can arrive while Start is still here.
            RoleManager.Instance.Start(_publisherService);

            // The coordinator is registered first, so that a Stop after the check below still
            // stops it. Stop may have been called while roles were starting; then it never starts.
            var coordinator = Coordinator.CreateCoordinator();
            if (!_run)
            {
                return;
            }

            // ConnectPublisherService is passed as a callback so the coordinator can re-establish
            // the connection; the callback itself returns early after Stop or while the connection
            // is already ready.
            coordinator.Init(_publisherService, ServerConfiguration.Instance, RoleManager.Instance.InputRole, ConnectPublisherService);
            coordinator.Start();
        }

        /// <summary>
        /// Records the crash in log4net and telemetry, then in the Windows event log, and ends the
        /// process with exit code 0. The first two are wrapped in a try, so a logging failure still
        /// reaches the event log write and the exit.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                _log.Error("Unhandled exception: " + e.ExceptionObject);
                if (e.ExceptionObject != null && AppInsights.TelemetryEnabled)
                {
                    // An ExceptionObject that is not an Exception makes this cast throw; the catch
                    // below then logs that failure instead.
                    AppInsights.AI.TrackException((Exception)e.ExceptionObject);
                }
            }
            catch (Exception ex)
            {
                _log.Error("Got unhandled exception but failed to log it with error:" + ex);
            }

            EventLog.WriteEntry(Constants.ServerServiceName, "Unhandled exception", EventLogEntryType.Error);
            Environment.Exit(0);
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            var pluginFolder = Path.Combine(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                "plugins");
            var dllName = args.Name.Split(",".ToCharArray());
            if (dllName.Length == 0)
            {
                return null;
            }

            var dllFilePath = Path.Combine(pluginFolder, dllName[0] + ".dll");

            // Returning null when the file is absent tells the runtime this handler has no match,
            // so the original load failure proceeds.
            return !new FileInfo(dllFilePath).Exists ? null : Assembly.LoadFrom(dllFilePath);
        }

        /// <summary>
        /// Builds the root URL, creates the publisher service with the stored identity and makes a
        /// first connection attempt. It returns false only when building the service throws; a
        /// failed connection attempt still returns true and leaves retries to the coordinator
        /// callback.
        /// </summary>
        private bool InitPublisherConnection()
        {
            ServerConnectionSettings serverConnectionSettings = ServerConfiguration.Instance.ServerConnectionSettings;
            SecurityTokenServiceSettings securityTokenServiceSettings =
                ServerConfiguration.Instance.SecurityTokenServiceSettings;
            ServerSettings serverSettings = ServerConfiguration.Instance.ServerSettings;

            var identityOptions = new IdentityOptions(
                securityTokenServiceSettings.Issuer,
                securityTokenServiceSettings.SyncServiceClientId,
                securityTokenServiceSettings.SyncServiceClientScopes);

            var serviceRootUrl = serverConnectionSettings.Protocol + "://" +
                                 ServerConfiguration.Instance.ServerConnectionSettings.Host + "/";
            if (serverConnectionSettings.Port != 443 && serverConnectionSettings.Port != 80)
            {
                serviceRootUrl = string.Format(
                    "{0}://{1}:{2}/",
                    serverConnectionSettings.Protocol,
                    ServerConfiguration.Instance.ServerConnectionSettings.Host,
                    serverConnectionSettings.Port);
            }

            _log.Info($"Connecting to remote server at \"{serviceRootUrl}\"");

            try
            {
                _publisherService = ServiceBuilder.BuildInternalValvavelPublisherService(
                    serverSettings.Identifier,
                    serviceRootUrl,
                    identityOptions);
            }
            catch (Exception ex)
            {
                _log.Error("Could not read the stored login for this machine. The file is missing, unreadable, or was protected on another computer. Run the Valvavel Sync Wizard to sign in again. Error: " + ex);
                return false;
            }

            // Set only after the service was built, so _serviceRootUrl and _publisherService are
            // assigned together.
            _serviceRootUrl = serviceRootUrl;

            // A failed first connection is logged inside ConnectPublisherService and does not fail
            // startup.
            ConnectPublisherService();
            return true;
        }

        /// <summary>
        /// Can be called repeatedly: it does nothing once stopped, before the service exists, or
        /// while the realtime connection is ready. Otherwise it checks authorization and starts the
        /// realtime connection only if that check succeeds. Both failures are logged and swallowed,
        /// so callers such as the coordinator never see an exception.
        /// </summary>
        private void ConnectPublisherService()
        {
            if (!_run || _publisherService == null || _publisherService.IsRealtimeConnectionReady)
            {
                return;
            }

            try
            {
                // AsyncContext.Run blocks until the asynchronous check finishes and rethrows its
                // exception on this thread, so the catch below sees authorization failures.
                AsyncContext.Run(() => _publisherService.CheckAuthorization());
            }
            catch (Exception ex)
            {
                _log.Error("Failed to connect to remote server at \"" + _serviceRootUrl + "\" with error: " + ex);
                return;
            }

            try
            {
                // Reached only after authorization succeeded.
                AsyncContext.Run(() => { _publisherService.StartSignalRConnection(_serviceRootUrl); });
            }
            catch (Exception ex)
            {
                _log.Error("Failed to start the realtime connection with error: \"" + ex.Message + "\"");
            }
        }

        private void StopCoreConnection()
        {
            _publisherService?.Stop();
        }

        /// <summary>
        /// Clears _run first, so Start, waiting startup paths and the reconnect callback stop, then
        /// shuts down coordinators, roles and the server connection in that order.
        /// </summary>
        public void Stop()
        {
            _log.Info("Stopping service...");
            _run = false;

            StopStep("coordinators", () => Coordinator.StopAll(CoordinatorStopTimeout));
            StopStep("the roles", () => RoleManager.Instance?.Stop());
            StopStep("the server connection", StopCoreConnection);

            try
            {
                // A failing event log write is ignored so it cannot turn a completed shutdown into
                // an error.
                EventLog.WriteEntry(Constants.ServerServiceName, "Valvavel Sync stopped");
            }
            catch { }
        }

        /// <summary>
        /// Runs one shutdown step and logs its exception as a warning instead of rethrowing, so
        /// every later step still runs.
        /// </summary>
        private static void StopStep(string what, Action stop)
        {
            try
            {
                stop();
            }
            catch (Exception ex)
            {
                _log.Warn("Failed to stop " + what + ", continuing the shutdown. " + ex);
            }
        }

        /// <summary>
        /// Moves the previous log folder aside under a timestamped name, recreates the folder
        /// empty, writes log.config from the embedded template with its placeholders filled, and
        /// points log4net at that file. The static _log is fetched again afterwards so later
        /// messages use the new configuration.
        /// </summary>
        public static void InitLogger()
        {
            DirectoryInfo logFolder =
                ServerConfiguration.Instance.StorageSettings.GetFolder(FOLDERS.Log);
            if (logFolder.Exists)
            {
                try
                {
                    // Sibling folders whose names start with logs_ are deleted before the current
                    // folder is moved. Any failure while deleting, moving or recreating is
                    // swallowed, so setup continues with whatever folder state remains.
                    var allFoldersZips = logFolder.Parent.EnumerateDirectories().Where(a => a.Name.StartsWith("logs_"));
                    
                    foreach (var loFolder in allFoldersZips)
                    {
                        loFolder.Delete(true);
                    }
                    
                    // The new folder name is the old full path plus an underscore and a
                    // yyyyMMddHHmmss timestamp; Create then makes an empty folder at the original
                    // path for this run's logs.
                    Directory.Move(logFolder.FullName, logFolder.FullName + "_" + DateTime.Now.ToString("yyyyMMddHHmmss"));
                    logFolder.Create();
                }
                catch { }
            }
            else
            {
                logFolder.Create();
            }

            // log.config is rebuilt from the template on every start, so changes to the template
            // or to LogLevel take effect on restart.
            var logConfig = new FileInfo(Path.Combine(logFolder.FullName, "log.config"));
            if (logConfig.Exists)
            {
                logConfig.Delete();
            }

            var logConfigText = Properties.Resources.log;
            logConfigText = logConfigText.Replace("[LOG_DIR]", logFolder.FullName);
            // Measurement logging is fixed at DEBUG, while the general level comes from
            // ServerSettings.LogLevel.
            logConfigText = logConfigText.Replace("[MEASURE_LOG_LEVEL]", "DEBUG");
            logConfigText = logConfigText.Replace("[LOG_LEVEL]", ServerConfiguration.Instance.ServerSettings.LogLevel);

            try
            {
                EventLog.WriteEntry(
                    Constants.ServerServiceName,
                    "Valvavel Sync started and logging initiated to: " +
                    logFolder.FullName);
            }
            catch (Exception)
            {
            }

            // The file is written and closed before XmlConfigurator reads it, so log4net sees the
            // complete configuration.
            FileStream fileStream = logConfig.Create();
            var streamWriter = new StreamWriter(fileStream);
            streamWriter.Write(logConfigText);
            streamWriter.Close();
            fileStream.Close();

            XmlConfigurator.Configure(logConfig);
            _log = LogManager.GetLogger(typeof(Server));

            _log.Info("Logger initialized and started with Log level: " + ServerConfiguration.Instance.ServerSettings.LogLevel);
        }

        /// <summary>
        /// Takes the last subkey name under the NDP registry key and strips its first character. It
        /// parses the rest with en-US number format, so "v3.5" becomes 3.5, and reads that key's SP
        /// value, defaulting to 0. An error is logged only below 3.5 SP1; a missing key or an
        /// unparsable name is silently ignored.
        /// </summary>
        private static void CheckDotNetVersion()
        {
            try
            {
                Microsoft.Win32.RegistryKey netNdpKey =
                    Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                        "SOFTWARE\\Microsoft\\NET Framework Setup\\NDP");
                var versions = netNdpKey.GetSubKeyNames();
                string highestVersion = versions[versions.Length - 1];
                var versionNumber = Convert.ToDouble(highestVersion.Remove(0, 1), System.Globalization.CultureInfo.GetCultureInfo("en-US").NumberFormat);
                var servicePack = Convert.ToInt32(netNdpKey.OpenSubKey(highestVersion)?.GetValue("SP", 0));


                if (versionNumber < 3.5 || (versionNumber == 3.5 && servicePack < 1))
                {
                    _log.Error(
                        "This application requires .NET 3.5 SP1. You currently have .NET " +
                        versionNumber
                        + " with SP" + servicePack + " installed. Please upgrade before starting Valvavel Sync.");
                }
            }
            catch
            {
            }
        }
    }
}
