/*
 * Runs one or more coordinators, each with a background loop on its own thread that takes a server
 * connection through login and registration and then keeps it in a steady run state. Events from
 * the connection are turned by HandleEvent into jobs on a locked queue, or handled at once. The
 * loop takes one job per pass, does it, and returns to the mode it was in before. Init must be
 * called before Start, because the loop reads the connection, configuration and roles that Init
 * stores. A static list tracks every coordinator created; the first one is marked original, and
 * only that one pulls remote settings, rewrites local configuration and sends its full settings at
 * registration.
 */
using log4net;
using Valvavel.Contracts.Encoders;
using Valvavel.Contracts.Server;
using Valvavel.Server.Configuration;
using Valvavel.Server.Managers;
using AldeVel.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Valvavel.Server.Core;
using AldeVel.Constants;
using AldeVel.Models.Settings;
using Valvavel.Utils.Tools;
using AldeVel.Models.Base;
using AldeVel.Models.Events;
using StackExchange.Redis;
using Newtonsoft.Json;

namespace Valvavel.Server
{
    public class Coordinator
    {
        /// <summary>
        /// States of the main loop: LOGIN, REGISTER and RUN are lasting states, while the others
        /// are one-pass jobs that hand control back to saveMode once they finish.
        /// </summary>
        private enum RUN_MODE
        {
            LOGIN, REGISTER, RUN, UPDATE, PLAYERS_CHANGED, SERVER_RESTART, DATA_SOURCES_CHANGED, SERVER_UPGRADE, UPDATE_PLAYER_PACKAGE
        }
        private log4net.ILog log = log4net.LogManager.GetLogger(typeof(Coordinator));

        /// <summary>
        /// Current state, read and changed only inside Run; a not-ready connection forces it back
        /// to LOGIN on any pass.
        /// </summary>
        private RUN_MODE runMode;
        /// <summary>
        /// Mode to resume after a one-pass job; a single slot is enough because Run dequeues at
        /// most one job per pass and restores this mode in that same pass.
        /// </summary>
        private RUN_MODE saveMode;
        /// <summary>
        /// Filled by HandleEvent on the event callback's thread and drained by the loop thread, so
        /// changes are made under a lock on the queue itself.
        /// </summary>
        private Queue<RUN_MODE> jobList;
        /// <summary>
        /// Time of the last registration attempt in local time; RegisterService skips any call made
        /// within 30 seconds of it, and MinValue lets the first call go through at once.
        /// </summary>
        private DateTime lastRegisterAttempt = DateTime.MinValue;
        private DateTime nextPrimaryCheck = DateTime.MinValue;
        private string loginToken;
        private Thread runThread;
        private ServerConfiguration conf;
        /// <summary>
        /// Cleared by Stop; both the loop and WaitUntil check it, so a stop request ends the
        /// current wait within about 100 ms.
        /// </summary>
        private bool run = true;
        private bool IsPrimary = false;
        /// <summary>
        /// True only for the first coordinator ever created; it decides who applies remote settings
        /// in UpdateService and whose local settings are sent in RegisterService.
        /// </summary>
        private bool IsOriginal = false;
        /// <summary>
        /// Static lock shared by every instance: it guards creation of the coordinator list and
        /// also serializes SaveService writes to the shared config file.
        /// </summary>
        private static object _coordinatorLock = new object();
        private IInputRole inputRole;
        private IOutputRole outputRole;
        private IServerRole coreRole;
        private IServerConnection _serverConnection;
        /// <summary>
        /// Stays null until the first CreateCoordinator call; that null check is how the original
        /// instance is picked.
        /// </summary>
        private static List<Coordinator> coordinators = null;

        private Coordinator()
        {
            jobList = new Queue<RUN_MODE>();
        }

        /// <summary>
        /// Creates a new server. Server connection and plugin must be initialized before started
        /// </summary>
        public static Coordinator CreateCoordinator()
        {
            Coordinator newServer = null;
            lock (_coordinatorLock)
            {
                newServer = new Coordinator();
                // The list is only ever emptied and is never set back to null, so after StopAll
                // any new coordinator is not original.
                if (coordinators == null)
                {
                    newServer.IsOriginal = true;
                    coordinators = new List<Coordinator>();
                }
                coordinators.Add(newServer);
            }
            return newServer;
        }

        /// <summary>
        /// Stops a server and removes it from the list of created servers
        /// </summary>
        public static void StopCoordinator(Coordinator coord)
        {
            // Stop can block for about 2 seconds while the loop winds down, and only after that is
            // the coordinator taken off the list.
            coord.Stop();
            coordinators.Remove(coord);
        }

        /// <summary>
        /// Stops all created servers
        /// </summary>
        public static void StopAll()
        {
            if (coordinators != null && coordinators.Count > 0)
            {
                // Coordinators are stopped one after another, so with three running loops that
                // ignore the stop flag this can take about 6 seconds.
                coordinators.ForEach(a => a.Stop());
                coordinators.Clear();
            }
        }

        /// <summary>
        /// Returns true if server has been registered at least once. If serverConnection is null then the first server in the servers list
        /// will be used to determine true/false
        /// </summary>
        public static bool CheckIfRegistered(IServerConnection serverConnection)
        {
            Coordinator coord = null;
            if (coordinators != null && coordinators.Count > 0)
            {
                // With no connection given, the answer comes from the first coordinator created;
                // otherwise coordinators are matched by connection Identifier.
                if (serverConnection == null)
                {
                    coord = coordinators[0];
                }
                else
                {
                    coord = coordinators.FirstOrDefault(a => a.ServerConnection.Identifier == serverConnection.Identifier);
                }
                if (coord != null)
                {
                    return coord.IsRegistered;
                }
            }
            return false;
        }

        /// <summary>
        /// Starts the server. Must be initiated and an role must have been added before this is called
        /// </summary>
        public void Start(string extraName = "")
        {
            // A new thread is created on every call; the thread name carries the extra name given,
            // which helps tell instances apart in logs.
            runThread = new Thread(new ThreadStart(Run));
            runThread.Name = "Coordinator " + extraName;
            runThread.Start();
        }

        /// <summary>
        /// Stops a server. 
        /// </summary>
        public void Stop()
        {
            run = false;
            // The loop has 2 seconds to notice the cleared flag. A job still blocked in a network
            // or file call after that gets its thread aborted.
            DateTime endTime = DateTime.UtcNow.AddSeconds(2);
            while ((runThread != null) && (runThread.IsAlive) && (DateTime.UtcNow < endTime))
                System.Threading.Thread.Sleep(10);

            if ((runThread != null) && (runThread.IsAlive))
            {
                runThread.Abort();
            }
            log.Info("Coordinator has stopped");
        }

        /// <summary>
        /// Connection to the server
        /// </summary>
        public IServerConnection ServerConnection
        {
            get
            {
                return _serverConnection;
            }
        }

        /// <summary>
        /// Initialize server instance
        /// </summary>
        public void Init(IServerConnection serverConnection, ServerConfiguration conf, IInputRole inputRole, IOutputRole outputRole, IServerRole coreRole)
        {
            // All five references are stored as given; input, output and core roles may be null,
            // and the loop checks for that before using them.
            this._serverConnection = serverConnection;
            this.conf = conf;
            this.inputRole = inputRole;
            this.outputRole = outputRole;
            this.coreRole = coreRole;
        }

        /// <summary>
        /// The main loop
        /// </summary>
        private void Run()
        {
            while (run)
            {
                try
                {
                    // Default pause of 250 ms per pass; each case below can replace it, and the
                    // pause is taken after every pass, jobs included.
                    TimeSpan SleepTime = new TimeSpan(0, 0, 0, 0, 250);

                    //Login
                    //Check if is login connection is ready

                    if (!_serverConnection.IsConnectionReady)
                    {
                        // Dropping to LOGIN here also stops jobs from being dequeued, so queued
                        // events wait until the connection is ready again.
                        runMode = RUN_MODE.LOGIN;
                    }

                    //Check if there are some jobs waiting, and no login is needed
                    lock (jobList)
                    if ((jobList.Count > 0) && (runMode != RUN_MODE.LOGIN))
                    {
                        saveMode = runMode;
                        runMode = jobList.Dequeue();
                    }

                    try
                    {
                        switch (runMode)
                        {
                            case RUN_MODE.LOGIN:
                                log.Info("Coordinator is in LOGIN");
                                // LOGIN does not connect by itself; it only polls the connection's
                                // readiness, every 1 second when a core role exists and every 2
                                // seconds when it doesn't.
                                if (_serverConnection.IsConnectionReady)
                                {
                                    //We are logged in, so move on to register
                                    runMode = RUN_MODE.REGISTER;
                                }
                                else if (coreRole != null)
                                {
                                    SleepTime = new TimeSpan(0, 0, 1);
                                }
                                else
                                {
                                    SleepTime = new TimeSpan(0, 0, 2);
                                }
                                break;
                            case RUN_MODE.REGISTER:
                                log.Info("Coordinator is in REGISTER");
                                // The event subscription runs on every REGISTER pass, retries
                                // included, before registration is tried.
                                ConnectToEventsHub();
                                // RegisterService also returns false when it is throttled, so a
                                // retry interval shorter than 30 seconds just leads to passes that
                                // do no work until the throttle expires.
                                if (RegisterService())
                                {
                                    runMode = RUN_MODE.RUN;
                                }
                                else
                                {
                                    SleepTime = conf.ServerSettings.ServerRetryInterval;
                                }
                                break;
                            case RUN_MODE.RUN:
                                // While jobs are waiting, the short default pause is kept so the
                                // next job is taken on the following pass instead of after a full
                                // check interval.
                                if (jobList.Count == 0)
                                {
                                    SleepTime = conf.ServerSettings.ServerCheckInterval;
                                }
                                break;
                            case RUN_MODE.UPDATE:
                                log.Info("Coordinator is in UPDATE");
                                UpdateService();
                                // Each job case restores the saved mode, so a job that arrives
                                // during REGISTER returns to REGISTER, not to RUN.
                                runMode = saveMode;
                                break;
                            case RUN_MODE.PLAYERS_CHANGED:
                                log.Info("Coordinator is in PLAYERS_CHANGED");
                                if (outputRole != null)
                                {
                                    outputRole.UpdatePlayerList(_serverConnection, _serverConnection.Identifier);
                                }
                                else
                                {
                                    log.Info("Ignoring players since no output role was found");
                                }
                                runMode = saveMode;
                                break;
                            case RUN_MODE.UPDATE_PLAYER_PACKAGE:
                                log.Info("Coordinator is in UPDATE_PLAYER_PACKAGE");
                                if (outputRole != null)
                                {
                                    outputRole.UpdatePlayerPackage(_serverConnection, _serverConnection.Identifier);
                                }
                                else
                                {
                                    log.Info("Ignoring Update players package since no output role was found");
                                }
                                runMode = saveMode;
                                break;
                            case RUN_MODE.DATA_SOURCES_CHANGED:
                                log.Info("Coordinator is in DATA_SOURCES_CHANGED");
                                if (inputRole != null)
                                {
                                    inputRole.UpdateDataSourcesList(_serverConnection, _serverConnection.Identifier);
                                }
                                else
                                {
                                    log.Info("Ignoring data sources since no input role was found");
                                }
                                runMode = saveMode;
                                break;
                            case RUN_MODE.SERVER_RESTART:
                                log.Info("Coordinator is in SERVER_RESTART");
                                RestartServer();
                                runMode = saveMode;
                                break;
                            case RUN_MODE.SERVER_UPGRADE:
                                log.Info("Coordinator is in SERVICE_UPGRADE");
                                UpgradeService();
                                runMode = saveMode;
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Warn("Failed to execute command " + runMode.ToString());
                        log.Error("Error details: ", ex);
                        SleepTime = conf.ServerSettings.ServerRetryInterval;
                        log.Info("Wait " + conf.ServerSettings.ServerRetryInterval.TotalSeconds + " before retry");
                        // The saved mode is dropped on failure: for example, an UPDATE that throws
                        // after a successful registration goes to RUN after the retry wait, and
                        // before any registration it goes to REGISTER.
                        runMode = IsRegistered ? RUN_MODE.RUN : RUN_MODE.REGISTER;
                    }
                    lock (jobList)
                    jobList.TrimExcess();

                    // Waits in 100 ms steps and returns early once Stop clears the flag.
                    WaitUntil(DateTime.UtcNow.Add(SleepTime));
                }
                catch (Exception ex)
                {
                    // Catches failures outside the job switch, such as the readiness check or the
                    // wait, then resumes in RUN after a fixed 1 second pause.
                    log.Error("Failed to execute command. ", ex);
                    runMode = RUN_MODE.RUN;
                    Thread.Sleep(1000);
                }
            }

            log.Info("Coordinator stopped.");
        }

        /// <summary>
        /// Static, so even with several coordinators only one upgrade download and hand-off can run
        /// at a time.
        /// </summary>
        private static object upgradeLock = new object();

        private void UpgradeService()
        {
            lock (upgradeLock)
            {
                ServiceType serviceType = ServiceType.BelsaZa;
                log.Info("ServiceType " + serviceType);
                // The latest version is looked up by the enum value's name; with no match the
                // upgrade ends without downloading anything.
                ServiceVersion version = _serverConnection.GetLatestServiceVersion(serviceType.ToString());
                if (version == null)
                {
                    log.Warn("Could not find any matching version on server, will abort upgrade");
                    return;
                }
                //download the msi
                log.Info("Upgrading Valvavel Sync 10 to version " + version.Version);
                string tempDir = ServerConfiguration.Instance.StorageSettings.GetFolder(FOLDERS.Temp).FullName;
                // A new GUID file name in the temp folder keeps each download apart from earlier
                // ones.
                FileInfo msiFile = new FileInfo(Path.Combine(tempDir, Guid.NewGuid().ToString() + ".msi"));
                log.Info("Msi path: " + msiFile.Directory.FullName);
                using (var client = new System.Net.WebClient())
                {
                    // The download blocks the loop thread until it ends; if it throws, Run logs
                    // the error and waits the retry interval.
                    client.DownloadFile(version.Media.MediaUrl, msiFile.FullName);
                }

                // An empty or missing file counts as a failed download, and the method stops
                // before any process is started.
                if (!msiFile.Exists || msiFile.Length == 0)
                {
                    log.Error("Failed to upgrade Valvavel Sync 10, failed to download msi from server.");
                    return;
                }
                log.Info("Successfully downloaded new msi");


                // The restart helper and the two libraries it is copied with go from the running
                // folder to temp, and the copy in temp is started with /upgrade and the quoted MSI
                // path. If the helper is absent, the downloaded MSI stays unused.
                FileInfo restartServiceFile = new FileInfo(Path.Combine(conf.StorageSettings.GetFolder(FOLDERS.Running).FullName, "RestartService.exe"));
                if (restartServiceFile.Exists)
                {
                    FileInfo mainExeFile = new FileInfo(Path.Combine(conf.StorageSettings.GetFolder(FOLDERS.Temp).FullName, "RestartService.exe"));
                    restartServiceFile.CopyTo(mainExeFile.FullName, true);
                    new FileInfo(Path.Combine(conf.StorageSettings.GetFolder(FOLDERS.Running).FullName, "log4net.dll"))
                        .CopyTo(Path.Combine(conf.StorageSettings.GetFolder(FOLDERS.Temp).FullName, "log4net.dll"), true);
                    new FileInfo(Path.Combine(conf.StorageSettings.GetFolder(FOLDERS.Running).FullName, "Valvavel 10 Client.dll"))
                        .CopyTo(Path.Combine(conf.StorageSettings.GetFolder(FOLDERS.Temp).FullName, "Valvavel 10 Client.dll"), true);
                    log.Debug("Upgrade start process " + mainExeFile.FullName);
                    ProcessStartInfo info = new ProcessStartInfo
                    {
                        FileName = mainExeFile.FullName,
                        Arguments = "/upgrade \"" + msiFile.FullName + "\""
                    };
                    // The helper is started and not waited on, so the job ends at once and the
                    // loop carries on.
                    new Process { StartInfo = info }.Start();
                }
            }
        }

        private void UpdateService()
        {
            // Non-original coordinators do nothing for UPDATE jobs; only the original applies
            // remote data to the shared configuration.
            if (IsOriginal)
            {
                log.Debug("Valvavel Sync 10 update settings");
                Service serverData = _serverConnection.GetResource<Service>(_serverConnection.Identifier, true);
                // These are static, so whichever update ran last sets them for every coordinator.
                ServiceName = serverData.Name;
                ServiceVersion = serverData.Version;

                bool needSave = false;
                // Each remote key is compared with the local value, and only changed ones are
                // written; for example, three keys with one difference lead to one SetValue and a
                // single Save.
                foreach (string key in serverData.Settings.GetKeys())
                {
                    string currentSetting = ServerConfiguration.Instance.Settings.GetValue(key);
                    string newSettings = serverData.Settings.GetValue(key);
                    if (currentSetting != newSettings)
                    {
                        ServerConfiguration.Instance.Settings.SetValue(key, newSettings);
                        needSave = true;
                    }
                }
                if (needSave)
                {
                    ServerConfiguration.Instance.Save();
                }

                log.Debug("Update role settings");
                if (serverData.Roles != null)
                {
                    // Roles are updated only when the server sends a role list; the plugin updates
                    // below get only the plugins of their own type.
                    RoleManager.Instance.UpdateSettings(serverData.Settings, serverData.Roles);
                }

                log.Debug("Update input plugins settings");
                if (inputRole != null)
                {
                    inputRole.UpdatePluginsSettings(serverData.Settings, serverData.Plugins.FindAll(a => a.PluginType == ServicePluginType.Input));
                }

                log.Debug("Update output plugins settings");
                if (outputRole != null)
                {
                    outputRole.UpdatePluginsSettings(serverData.Settings, serverData.Plugins.FindAll(a => a.PluginType == ServicePluginType.Output));
                }
                // The service is fetched a second time with the flag false, and that result is
                // what gets written to the local file.
                var folderAndPlayerServerData = _serverConnection.GetResource<Service>(_serverConnection.Identifier, false);
                SaveService(folderAndPlayerServerData);
            }
        }

        /// <summary>
        /// Runs on the connection's callback thread and holds the queue lock for the whole
        /// dispatch; repeated events add repeated jobs, and each one runs on its own pass.
        /// </summary>
        private void HandleEvent(ServiceEventTypes eventType)
        {
            lock (jobList)
            if (eventType == ServiceEventTypes.Update)
            {
                jobList.Enqueue(RUN_MODE.UPDATE);
            }
            else if (eventType == ServiceEventTypes.Players)
            {
                jobList.Enqueue(RUN_MODE.PLAYERS_CHANGED);
            }
            else if (eventType == ServiceEventTypes.DataSources)
            {
                jobList.Enqueue(RUN_MODE.DATA_SOURCES_CHANGED);
            }
            else if (eventType == ServiceEventTypes.Restart)
            {
                jobList.Enqueue(RUN_MODE.SERVER_RESTART);
            }
            else if (eventType == ServiceEventTypes.Upgrade)
            {
                jobList.Enqueue(RUN_MODE.SERVER_UPGRADE);
            }
            else if (eventType == ServiceEventTypes.WorkList)
            {
                if (RoleManager.Instance.ConversionRole != null)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("Received worklist changed event");
                    }
                    // Worklist events skip the queue and are passed straight to the conversion
                    // role, if one exists, on the callback thread.
                    RoleManager.Instance.ConversionRole.WorkListChanged();
                }
            }
            else if (eventType == ServiceEventTypes.UpdatePlayerPackage)
            {
                jobList.Enqueue(RUN_MODE.UPDATE_PLAYER_PACKAGE);
            }
            else if (eventType == ServiceEventTypes.Pause)
            {
                // Pause and Play also skip the queue and flip a static status flag at once.
                Core.Server.ServiceStatus = false;
            }
            else if (eventType == ServiceEventTypes.Play)
            {
                Core.Server.ServiceStatus = true;
            }
            else
            {
                log.Warn("Valvavel Sync 10 got an unknown event message:" + eventType);
            }
        }

        private bool RegisterService()
        {
            bool success = false;

            // Example: a failed attempt at t=0 with a 5 second retry interval makes the calls at
            // t=5 to t=25 return false without contacting the server, and the next real attempt
            // comes at about t=30 or later.
            if (lastRegisterAttempt.AddSeconds(30) < DateTime.Now)
            {
                try
                {
                    Service service = _serverConnection.GetResource<Service>(_serverConnection.Identifier, false);
                    // When no service record exists yet, a new one with Id 0 is built, and that
                    // sends it to the create branch below.
                    if (service == null)
                    {
                        service = new Service();
                        service.Id = 0;
                        service.Identifier = _serverConnection.Identifier;
                        // A separate sync identifier is recorded only when the configured
                        // identifier differs from the connection's identifier.
                        if (conf.ServerSettings.Identifier != _serverConnection.Identifier)
                        {
                            service.SyncIdentifier = conf.ServerSettings.Identifier;
                        }
                        service.IpAddress = conf.ServerSettings.IPAddress.ToString();
                        service.Modules = "";
                        if (IsOriginal)
                        {
                            service.Name = Environment.MachineName;
                        }
                        else
                        {
                            // Non-original coordinators add the connection's user name, so several
                            // instances on one machine get different names.
                            service.Name = Environment.MachineName + " " + _serverConnection.UserName;
                        }
                    }

                    // Version, host name, plugins and roles are refreshed on every registration,
                    // for existing records as well as new ones.
                    service.Version = conf.ServerSettings.Version;
                    service.HostName = conf.ServerSettings.HostName;

                    List<ServicePlugin> servicePlugins = new List<ServicePlugin>();
                    List<ServiceRole> serverRoles = new List<ServiceRole>();

                    if (inputRole != null)
                    {
                        servicePlugins.AddRange(inputRole.GetPluginsAsModel());
                    }
                    if (outputRole != null)
                    {
                        servicePlugins.AddRange(outputRole.GetPluginsAsModel());
                    }
                    //Add all roles
                    foreach (IRole role in RoleManager.Instance.Roles)
                    {
                        serverRoles.Add(role.ToModel());
                    }
                    service.Plugins = servicePlugins;
                    service.Roles = serverRoles;

                    if (IsOriginal)
                    {
                        // The original sends its full local settings minus the Identifier and
                        // PortalUrl entries of the Service section; the others send empty
                        // settings.
                        service.Settings = new BaseSettings(ServerConfiguration.Instance.Settings.ToJsonString());
                        service.Settings.RemoveSetting("Identifier", "Service");
                        service.Settings.RemoveSetting("PortalUrl", "Service");
                    }
                    else
                    {
                        service.Settings = new BaseSettings();
                    }

                    // A positive Id means the record already exists on the server and is saved;
                    // otherwise it is created, and a null result becomes an exception so success
                    // stays false.
                    if (service.Id > 0)
                    {
                        _serverConnection.SaveResource(service);
                    }
                    else
                    {
                        service = _serverConnection.CreateResource<Service>(service);
                        if (service != null)
                        {
                            log.Debug("Valvavel Sync 10 is registered");
                        }
                        else
                        {
                            throw new Exception("Failed to Create service in Server.");
                        }
                    }
                    success = true;
                    IsRegistered = true;
                }
                catch (Exception ex)
                {
                    log.Debug("Failed to register Valvavel Sync 10 with error " + ex);
                    log.Warn("Failed to register Valvavel Sync 10. Try again later");
                    // A Forbidden response ends the whole process with exit code 0 instead of
                    // retrying.
                    if (ex.Message.Contains("status code: Forbidden"))
                    {
                        Environment.Exit(0);
                    }
                }
                finally
                {
                    // Set after success and after failure alike, so both start a new 30 second
                    // throttle window.
                    lastRegisterAttempt = DateTime.Now;
                }
            }
            return success;
        }

        private void RestartServer()
        {
            log.Info("Restart Valvavel Sync 10 service");
            string runningFolder = conf.StorageSettings.GetFolder(FOLDERS.Running).FullName;
            FileInfo restartServiceFile = new FileInfo(Path.Combine(runningFolder, "RestartService.exe"));
            log.Debug("Try to start process " + restartServiceFile.FullName);
            // If the helper is missing, the restart is logged but nothing else happens.
            if (restartServiceFile.Exists)
            {
                System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo(restartServiceFile.FullName);
                info.WorkingDirectory = runningFolder;
                // The wait time is passed in whole seconds with the "0" format, so 12.6 seconds
                // becomes "13".
                info.Arguments = " /restart \"Valvavel Sync 10\" " + conf.ServerSettings.ServiceRestartWaitTime.TotalSeconds.ToString("0");
                info.ErrorDialog = false;
                info.RedirectStandardOutput = false;
                info.RedirectStandardError = false;
                info.RedirectStandardInput = false;
                info.UseShellExecute = false;
                info.CreateNoWindow = false;
                new Process { StartInfo = info }.Start();
            }
        }

        private void WaitUntil(DateTime dateTime)
        {
            // Polls in 100 ms steps so a cleared run flag ends the wait quickly instead of after
            // the full pause.
            while (run && (DateTime.UtcNow < dateTime))
            {
                System.Threading.Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Static values filled from the service record during the original's UPDATE job; they stay
        /// null until that job succeeds.
        /// </summary>
        public static string ServiceName { get; set; }
        public static string ServiceVersion { get; set; }

        private void ConnectToEventsHub()
        {
            // The callback passes on only the event type; any other event data is ignored.
            _serverConnection.OnServiceEvent(e =>
            {
                HandleEvent(e.EventType);
            });
        }

        /// <summary>
        /// Set true on the first successful registration and never cleared here; Run's error
        /// handling and CheckIfRegistered depend on it.
        /// </summary>
        public bool IsRegistered
        {
            get;
            set;
        }

        /// <summary>
        /// Reads the service record from the same JSON file that SaveService writes, and returns an
        /// empty Service when the file is missing or cannot be read.
        /// </summary>
        private Service LoadService()
        {
            Service service = new Service();
            try
            {
                FileInfo serviceFile = new FileInfo(Path.Combine(ServerConfiguration.RunningDir, "config", "BelsaZa.config"));
                if (serviceFile.Exists)
                {
                    service = JsonConvert.DeserializeObject<Service>(File.ReadAllText(serviceFile.FullName));
                }
            }
            catch (Exception ex)
            {
                log.Warn("Failed to read serviceObject form disk.", ex);
            }
            return service;
        }

        private void SaveService(Service service)
        {
            // Every instance writes to the same path, so the static lock keeps writes from
            // overlapping; failures are logged and not thrown.
            lock (_coordinatorLock)
            {
                try
                {
                    FileInfo serviceFile = new FileInfo(Path.Combine(ServerConfiguration.RunningDir, "config", "BelsaZa.config"));
                    var serviceJsonString = JsonConvert.SerializeObject(service, Newtonsoft.Json.Formatting.Indented);
                    File.WriteAllText(serviceFile.FullName, serviceJsonString, Encoding.UTF8);
                    // File access is widened only after the write succeeds; a failed write skips
                    // this step and lands in the catch.
                    Files.AllowAllUsersAccess(serviceFile);
                }
                catch (Exception ex)
                {
                    log.Warn("Failed to write serviceObject to disk.", ex);
                }
            }
        }
    }
}
