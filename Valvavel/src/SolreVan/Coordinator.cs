/*
 * Drives one connection to the publishing server as a polling state machine. Start runs a loop on
 * the caller's thread that moves from LOGIN to REGISTER to RUN. Service events pushed by the
 * publisher are queued as one-off jobs, which the loop runs between polls before returning to the
 * mode it left. Callers create instances through CreateCoordinator, supply dependencies with Init,
 * and only then call Start. StopAll clears the run flag and waits on each instance's stopped
 * signal. Only the original coordinator pushes the machine name and local settings to the server,
 * and pulls server settings back into the shared configuration and the service file on disk.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using AldeVel.Models;
using SolreVan.Configuration;
using SolreVan.Managers;
using Newtonsoft.Json;
using QuataVel.Server;
using QuataVel.Services.Interfaces;
using AldeVel.Models.Events;
using QuataVel.Services;
using Nito.AsyncEx;

namespace SolreVan
{
    public class Coordinator
    {
        /// <summary>
        /// States of the loop. The first three form the main progression; the rest are jobs that
        /// run once and then restore saveMode.
        /// </summary>
        private enum RUN_MODE
        {
            LOGIN,
            REGISTER,
            RUN,
            UPDATE,
            PLAYERS_CHANGED,
            SERVER_RESTART,
            DATA_SOURCES_CHANGED,
            SERVER_UPGRADE,
            UPDATE_PLAYER_PACKAGE,
        }
        private RUN_MODE runMode;
        /// <summary>
        /// Mode to return to after a job finishes; it is set each time a job is dequeued.
        /// </summary>
        private RUN_MODE saveMode;
        /// <summary>
        /// HandleEvent fills this queue on whichever thread the publisher raises events, and Run
        /// drains it. Every access except the count check in the RUN case takes a lock on the queue
        /// itself.
        /// </summary>
        private Queue<RUN_MODE> jobList;
        private string loginToken;
        private ILog log = LogManager.GetLogger(typeof(Coordinator));
        /// <summary>
        /// Volatile so that a Stop call from another thread is seen by the loop and by WaitUntil,
        /// which then end within about 100 ms.
        /// </summary>
        private volatile bool run = true;
        /// <summary>
        /// Set once Run has returned, whether normally or by exception; StopAll waits on it.
        /// </summary>
        private readonly ManualResetEventSlim stopped = new ManualResetEventSlim(false);
        private Thread runThread;
        private ServerConfiguration conf;
        private bool subscribedToServiceEvents = false;
        private bool IsPrimary = false;
        private bool IsOriginal = false;
        private IInputRole inputRole;
        private IValvavelPublisherService _publisherService;
        /// <summary>
        /// Guards the static coordinator list and also serializes SaveService writes across all
        /// instances.
        /// </summary>
        private static object _coordinatorLock = new object();
        private static readonly TimeSpan MinRegisterRetryDelay = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan MaxForbiddenRetryDelay = TimeSpan.FromMinutes(15);
        /// <summary>
        /// Earliest UTC time at which RegisterService may contact the server again; MinValue lets
        /// the first attempt run at once.
        /// </summary>
        private DateTime nextRegisterAttempt = DateTime.MinValue;
        /// <summary>
        /// Current back-off after forbidden replies. Zero means the next refusal starts from the
        /// normal retry delay.
        /// </summary>
        private TimeSpan forbiddenRetryDelay = TimeSpan.Zero;
        /// <summary>
        /// Stays null until the first coordinator is created, which is how IsOriginal is decided.
        /// StopAll empties the list but leaves it non-null, so coordinators created after a StopAll
        /// are not original.
        /// </summary>
        private static List<Coordinator> coordinators = null;
        private DateTime nextPrimaryCheck = DateTime.MinValue;
        /// <summary>
        /// Optional callback that the LOGIN state invokes on each pass while the connection is not
        /// ready.
        /// </summary>
        private Action _reconnect;
        private Coordinator()
        {
            jobList = new Queue<RUN_MODE>();
        }

        /// <summary>
        /// Creation and the original check happen under one lock, so two concurrent calls cannot
        /// both see a null list and both become original.
        /// </summary>
        public static Coordinator CreateCoordinator()
        {
            Coordinator coord = null;
            lock (_coordinatorLock)
            {
                coord = new Coordinator();
                if (coordinators == null)
                {
                    coord.IsOriginal = true;
                    coordinators = new List<Coordinator>();
                }
                coordinators.Add(coord);
            }
            return coord;
        }

        /// <summary>
        /// Stops all running coordinators and waits (at most <paramref name="timeout"/>) for each one
        /// of them to finish its current cycle.
        /// </summary>
        public static void StopAll(TimeSpan timeout)
        {
            List<Coordinator> coordinatorsToStop;
            lock (_coordinatorLock)
            {
                if (coordinators == null || coordinators.Count <= 0)
                    return;

                // Snapshots and clears the list under the lock, then stops and waits outside it,
                // so a slow coordinator does not block CreateCoordinator.
                coordinatorsToStop = coordinators.ToList();
                coordinators.Clear();
            }

            // Signals every coordinator first so they wind down in parallel, and the timeout
            // bounds the whole shutdown rather than each one.
            coordinatorsToStop.ForEach(c => c.Stop());

            // Uses one shared deadline. With a 10 s timeout and a first coordinator that takes 7
            // s, the second gets at most 3 s and any later ones only an immediate check.
            DateTime deadline = DateTime.UtcNow.Add(timeout);
            foreach (var coordinator in coordinatorsToStop)
            {
                TimeSpan remaining = deadline - DateTime.UtcNow;
                if (!coordinator.stopped.Wait(remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero))
                {
                    coordinator.log.Warn($"Coordinator did not stop within {timeout.TotalSeconds} seconds, continuing the shutdown.");
                }
            }
        }

        /// <summary>
        /// Blocks the calling thread until Stop or StopAll ends the loop. The finally releases
        /// StopAll even if Run throws.
        /// </summary>
        public void Start()
        {
            try
            {
                Run();
            }
            finally
            {
                stopped.Set();
            }
        }

        public void Stop()
        {
            run = false;
        }

        public IValvavelPublisherService PublisherService { get { return _publisherService; } }

        /// <summary>
        /// Must be called before Start, because Run dereferences the publisher service and the
        /// configuration on its first pass.
        /// </summary>
        public void Init(IValvavelPublisherService publisherService, ServerConfiguration conf, IInputRole inputRole, Action reconnect = null)
        {
            _publisherService = publisherService;
            this.conf = conf;
            this.inputRole = inputRole;
            _reconnect = reconnect;
        }

        private void Run()
        {
            while (run)
            {
                try
                {
                    // Default pause between passes; the states below lengthen it when there is
                    // nothing to do.
                    TimeSpan waittime = new TimeSpan(0, 0, 0, 0, 250);
                    // Losing the realtime connection overrides any state, including RUN, and sends
                    // the loop back to LOGIN.
                    if (!_publisherService.IsRealtimeConnectionReady)
                    {
                        runMode = RUN_MODE.LOGIN;
                    }
                    // Jobs stay queued while in LOGIN and run only once the loop has reached
                    // REGISTER or RUN. Each pass takes at most one job.
                    lock (jobList)
                    if (jobList.Count > 0 && runMode != RUN_MODE.LOGIN)
                    {
                        // The current mode here is REGISTER or RUN, since job states restore
                        // saveMode in the same pass. This means a job can run before registration
                        // has succeeded.
                        saveMode = runMode;
                        runMode = jobList.Dequeue();
                    }
                    try
                    {
                        switch (runMode)
                        {
                            case RUN_MODE.LOGIN:
                                log.Info($"Coordinator is in LOGIN (connection ready: {_publisherService.IsConnectionReady}, realtime connection ready: {_publisherService.IsRealtimeConnectionReady})");
                                if (_publisherService.IsConnectionReady && _publisherService.IsRealtimeConnectionReady)
                                {
                                    runMode = RUN_MODE.REGISTER;
                                }
                                else
                                {
                                    _reconnect?.Invoke();

                                    // If only the realtime link is up, the state rechecks in 2 s;
                                    // if it is down, it waits the configured retry interval.
                                    waittime = _publisherService.IsRealtimeConnectionReady ?
                                        new TimeSpan(0, 0, 2) :
                                        conf.ServerSettings.ServerRetryInterval;
                                }
                                break;
                            case RUN_MODE.REGISTER:
                                log.Info("Coordinator is in REGISTER");
                                // Subscribing is idempotent, so repeated REGISTER passes after
                                // reconnects add no duplicate handlers.
                                ConnectToEventsHub();
                                if (RegisterService())
                                {
                                    runMode = RUN_MODE.RUN;
                                }
                                else
                                {
                                    // Until its scheduled time, RegisterService returns false
                                    // without contacting the server. This wait makes the next pass
                                    // land on that time instead of polling every 250 ms.
                                    waittime = TimeUntilNextRegisterAttempt();
                                }
                                break;
                            case RUN_MODE.RUN:
                                // A waiting job keeps the short 250 ms pause so it is picked up on
                                // the next pass. Jobs queued during the long check interval wait
                                // until it ends, because WaitUntil watches only the run flag.
                                if (jobList.Count == 0)
                                {
                                    waittime = conf.ServerSettings.ServerCheckInterval;
                                }
                                break;
                            case RUN_MODE.UPDATE:
                                log.Info("Coordinator is in UPDATE");
                                UpdateService();
                                runMode = saveMode;
                                break;
                            case RUN_MODE.DATA_SOURCES_CHANGED:
                                log.Info("Coordinator is in DATA_SOURCES_CHANGED");
                                if (inputRole != null)
                                {
                                    inputRole.UpdateDataSourcesList(_publisherService, _publisherService.Identifier);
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
                            case RUN_MODE.PLAYERS_CHANGED:
                            // These jobs only return to the saved mode; no work is done for them
                            // here.
                            case RUN_MODE.UPDATE_PLAYER_PACKAGE:
                                runMode = saveMode;
                                break;
                        }

                    }
                    catch (Exception e)
                    {
                        log.Warn("Failed to execute command " + runMode);
                        log.Error("Error details: ", e);
                        // A failed job has already been dequeued and is not retried. After the
                        // retry interval the loop resumes in RUN if registered, otherwise in
                        // REGISTER.
                        waittime = conf.ServerSettings.ServerRetryInterval;
                        log.Info("Wait " + conf.ServerSettings.ServerRetryInterval.TotalSeconds + " before retry");
                        runMode = IsRegistered ? RUN_MODE.RUN : RUN_MODE.REGISTER;
                    }

                    lock (jobList)
                    jobList.TrimExcess();
                    WaitUntil(DateTime.UtcNow.Add(waittime));
                }
                catch (Exception e2)
                {
                    // Catches failures outside the state switch, such as in waiting or in the
                    // inner error handling, and resumes in RUN after a one-second pause. A lost
                    // connection still sends the loop back to LOGIN on the next pass.
                    log.Error("Failed to execute command. ", e2);
                    runMode = RUN_MODE.RUN;
                    Thread.Sleep(1000);
                }
            }
            log.Info("Coordinator stopped.");
        }

        private void UpgradeService()
        {
            log.Info("ServiceType " + AldeVel.Models.ServiceType.Sync);
            // Looks up the newest Sync version on the server; a null result aborts before anything
            // is downloaded.
            var msiInfo = AsyncContext.Run(() => _publisherService.GetLatestServiceVersion(ServiceType.Sync.ToString(), new System.Threading.CancellationToken()));
            if (msiInfo == null)
            {
                log.Warn("Could not find any matching version on server, will abort upgrade");
                return;
            }
            log.Info($"Upgrading Valvavel Sync to version {msiInfo.Version}");

            string tempFolder = ServerConfiguration.Instance.StorageSettings.GetFolder(FOLDERS.Temp).FullName;
            Guid newGuid = Guid.NewGuid();
            // A fresh GUID file name in the temp folder keeps each download from clashing with an
            // earlier one.
            FileInfo msiFile = new FileInfo(Path.Combine(tempFolder, newGuid.ToString() + ".msi"));
            log.Info("Msi path: " + msiFile?.Directory?.FullName);
            using (var webClient = new WebClient())
            {
                webClient.DownloadFile(msiInfo.Media.MediaUrl, msiFile.FullName);
            }

            // An absent or empty file counts as a failed download and stops the upgrade.
            if (!msiFile.Exists || msiFile.Length == 0)
            {
                log.Error("Failed to upgrade Valvavel Sync, failed to download msi from server.");
                return;
            }

            log.Info("Successfully downloaded new msi");

            // If RestartService.exe is not in the running folder, nothing past the download
            // happens and the downloaded file stays in the temp folder.
            FileInfo restart = new FileInfo(Path.Combine(conf.StorageSettings.GetFolder(FOLDERS.Running).FullName, "RestartService.exe"));
            if (restart.Exists)
            {
                // The restarter and its log4net dependency are copied to the temp folder and run
                // from there, outside the running folder. It is started with /upgrade and the
                // quoted path of the downloaded installer.
                FileInfo restartCopy = new FileInfo(Path.Combine(conf.StorageSettings.GetFolder(FOLDERS.Temp).FullName, "RestartService.exe"));
                restart.CopyTo(restartCopy.FullName, true);
                FileInfo log4net = new FileInfo(Path.Combine(conf.StorageSettings.GetFolder(FOLDERS.Running).FullName, "log4net.dll"));
                log4net.CopyTo(Path.Combine(conf.StorageSettings.GetFolder(FOLDERS.Temp).FullName, "log4net.dll"), true);
                log.Debug($"Upgrade start process {restartCopy.FullName}");
                var process = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = restartCopy.FullName,
                        Arguments = "/upgrade \"" + msiFile.FullName + "\""
                    }
                };
                process.Start();
            }

        }
        private void UpdateService()
        {
            // Only the original coordinator applies server settings; for any other, a
            // ServiceChanged event does nothing.
            if (IsOriginal)
            {
                log.Info("Valvavel Sync update settings");
                // The name and version from this fetch go into the static properties shared by
                // every coordinator.
                Service service = AsyncContext.Run(() => _publisherService.GetResource<Service>(_publisherService.Identifier, true));
                ServiceName = service.Name;
                ServiceVersion = service.Version;
                bool changeConf = false;
                // Only keys present in the server's settings are compared, so a local key the
                // server lacks is kept. The configuration is saved only if at least one value
                // changed.
                foreach (string key in service.Settings.GetKeys())
                {
                    string configuredValue = ServerConfiguration.Instance.Settings.GetValue(key);
                    string serverValue = service.Settings.GetValue(key);
                    if (configuredValue != serverValue)
                    {
                        ServerConfiguration.Instance.Settings.SetValue(key, serverValue);
                        changeConf = true;
                    }
                }
                if (changeConf)
                {
                    ServerConfiguration.Instance.Save();
                }

                log.Debug("Update role settings");
                if (service.Roles != null)
                {
                    RoleManager.Instance.UpdateSettings(service.Settings, service.Roles);
                }

                log.Debug("Update input plugins settings");
                if (inputRole != null)
                {
                    inputRole.UpdatePluginsSettings(service.Settings, service.Plugins.FindAll(a => a.PluginType == ServicePluginType.Input));
                }

                // A second fetch, with the flag false, supplies the copy that SaveService writes
                // to the service file on disk.
                Service serviceWithPrivateData = AsyncContext.Run(() => _publisherService.GetResource<Service>(_publisherService.Identifier, false));
                SaveService(serviceWithPrivateData);
            }
        }
        /// <summary>
        /// Runs on the publisher's event thread. Most events become queued jobs for the loop, while
        /// the two server status events take effect at once. Each event enqueues its own job, so
        /// duplicate events run repeatedly.
        /// </summary>
        private void HandleEvent(ServiceEventTypes eventType)
        {
            lock (jobList)
            if (eventType == ServiceEventTypes.ServiceChanged)
            {
                jobList.Enqueue(RUN_MODE.UPDATE);
            }
            else if (eventType == ServiceEventTypes.PlayersChanged)
            {
                jobList.Enqueue(RUN_MODE.PLAYERS_CHANGED);
            }
            else if (eventType == ServiceEventTypes.DataSourcesChanged)
            {
                jobList.Enqueue(RUN_MODE.DATA_SOURCES_CHANGED);
            }
            else if (eventType == ServiceEventTypes.ServiceRestart)
            {
                jobList.Enqueue(RUN_MODE.SERVER_RESTART);
            }
            else if (eventType == ServiceEventTypes.ServiceUpgrade)
            {
                jobList.Enqueue(RUN_MODE.SERVER_UPGRADE);
            }
            else if (eventType == ServiceEventTypes.UpdatePlayerPackage)
            {
                jobList.Enqueue(RUN_MODE.UPDATE_PLAYER_PACKAGE);
            }
            else if (eventType == ServiceEventTypes.TurnOffServerStatus)
            {
                Core.Server.ServiceStatus = false;
            }
            else if (eventType == ServiceEventTypes.TurnOnServerStatus)
            {
                Core.Server.ServiceStatus = true;
            }
            else
            {
                log.Warn("Valvavel Sync got an unknown event message:" + eventType);
            }
        }
        /// <summary>
        /// Returns true only when the service was saved or created on this call. Before
        /// nextRegisterAttempt it returns false at once without contacting the server.
        /// </summary>
        private bool RegisterService()
        {
            bool success = false;

            if (DateTime.UtcNow >= nextRegisterAttempt)
            {
                // The retry delay is the configured interval but never below 30 s: an interval of
                // 10 s gives 30 s, and one of 60 s stays 60 s.
                TimeSpan retryDelay = conf.ServerSettings.ServerRetryInterval > MinRegisterRetryDelay ? conf.ServerSettings.ServerRetryInterval : MinRegisterRetryDelay;
                // Reason logged if the server answers Forbidden. It is replaced before each later
                // server call, so the log names the step that was refused.
                string forbiddenReason = "The server refused to look up this computer's service (" + _publisherService.Identifier + "). " +
                    "It most likely belongs to a site the signed in account cannot access. " +
                    "Remove the service on that site, sign in with an account on that site, or stop Valvavel Sync and remove the Identifier setting from service.config " +
                    "to register this computer as a new service.";
                try
                {
                    Service regService = AsyncContext.Run(() => _publisherService.GetResource<Service>(_publisherService.Identifier, false));
                    // If the server has no service for this identifier, a new one is built with Id
                    // 0, which selects the create path below.
                    if (regService == null)
                    {
                        regService = new Service
                        {
                            Id = 0,
                            Identifier = _publisherService.Identifier,
                            IpAddress = conf.ServerSettings.IPAddress.ToString(),
                            Modules = ""
                        };

                        // When the configured identifier differs from the publisher's, the
                        // configured one is sent as the sync identifier.
                        if (conf.ServerSettings.Identifier != _publisherService.Identifier)
                        {
                            regService.SyncIdentifier = conf.ServerSettings.Identifier;
                        }

                        if (IsOriginal)
                        {
                            regService.Name = Environment.MachineName;
                        }
                    }
                    regService.Version = conf.ServerSettings.Version;
                    regService.HostName = conf.ServerSettings.HostName;
                    List<ServicePlugin> plugins = new List<ServicePlugin>();
                    if (inputRole != null)
                    {
                        plugins.AddRange(inputRole.GetPluginsAsModel());
                    }
                    List<ServiceRole> roles = RoleManager.Instance.Roles.Select(role => role.ToModel()).ToList();

                    regService.Plugins = plugins;
                    regService.Roles = roles;
                    // The original sends its full local configuration minus the Identifier and
                    // PortalUrl entries of the Service section; other coordinators send empty
                    // settings.
                    if (IsOriginal)
                    {
                        regService.Settings = new AldeVel.Models.Settings.BaseSettings(ServerConfiguration.Instance.Settings.ToJsonString());
                        regService.Settings.RemoveSetting("Identifier", "Service");
                        regService.Settings.RemoveSetting("PortalUrl", "Service");
                    }
                    else
                    {
                        regService.Settings = new AldeVel.Models.Settings.BaseSettings();
                    }

                    // Keys are generated only if none exist yet, so later registrations reuse the
                    // existing public key.
                    if (!EncryptionService.AreKeysAlreadyGenerated)
                    {
                        EncryptionService.GenerateKeys();
                    }

                    regService.RsaEncryptionPublicKey = EncryptionService.RsaEncryptionPublicKey;
                    // A positive Id means the server already knows this service, so it is updated;
                    // otherwise it is created. A null reply from create becomes an exception that
                    // the general catch handles.
                    if (regService.Id > 0)
                    {
                        forbiddenReason = "The signed in account is not allowed to update this computer's service " +
                            "(" + _publisherService.Identifier + "). Give its user profile permission to edit services, or sign in with another account.";
                        AsyncContext.Run(() => _publisherService.SaveResource<Service>(regService, ""));
                    }
                    else
                    {
                        forbiddenReason = "The signed in account is not allowed to create services on its site. " +
                            "Give its user profile permission to create services, or sign in with another account.";
                        regService = AsyncContext.Run(() => _publisherService.CreateResource<Service>(regService, true));
                        if (regService != null)
                        {
                            log.Info("Valvavel Sync is registered");
                        }
                        else
                            throw new Exception("Failed to Create service in Server.");
                    }
                    success = true;
                    IsRegistered = true;
                    forbiddenRetryDelay = TimeSpan.Zero;
                }
                catch (Exception e) when (IsForbidden(e))
                {
                    // Refused server-side permissions never fix themselves, so back off exponentially to avoid
                    // hammering the server and flooding the log with the same warning every retry interval.
                    forbiddenRetryDelay = forbiddenRetryDelay == TimeSpan.Zero ?
                        retryDelay :
                        TimeSpan.FromTicks(Math.Min(forbiddenRetryDelay.Ticks * 2, MaxForbiddenRetryDelay.Ticks));
                    // With a 30 s base, successive refusals give delays of 30 s, 60 s, 120 s, 240
                    // s, 480 s and then 15 min, since 960 s is capped at 900 s. A success resets
                    // the delay to zero.
                    retryDelay = forbiddenRetryDelay;
                    // The logged retry time uses the local clock, while the schedule itself is
                    // kept in UTC.
                    log.Error(forbiddenReason + " Trying again at " + DateTime.Now.Add(retryDelay).ToString("HH:mm:ss") + ".");
                }
                catch (Exception e)
                {
                    log.Warn("Failed to register Valvavel Sync. Try again later. Error: " + e);
                }
                finally
                {
                    // Runs on success and on every failure, so the next attempt is always at least
                    // retryDelay away.
                    nextRegisterAttempt = DateTime.UtcNow.Add(retryDelay);
                }
            }

            return success;
        }

        /// <summary>
        /// Never negative: once the attempt time has passed it returns zero, and the next pass
        /// retries immediately.
        /// </summary>
        private TimeSpan TimeUntilNextRegisterAttempt()
        {
            TimeSpan timeUntilNextAttempt = nextRegisterAttempt - DateTime.UtcNow;
            return timeUntilNextAttempt > TimeSpan.Zero ? timeUntilNextAttempt : TimeSpan.Zero;
        }

        /// <summary>
        /// Walks the inner-exception chain, so a Forbidden API error wrapped in other exceptions is
        /// still recognised.
        /// </summary>
        private static bool IsForbidden(Exception e)
        {
            for (Exception ex = e; ex != null; ex = ex.InnerException)
            {
                if (ex is QuataVel.Exceptions.ValvavelApiException apiException &&
                    apiException.StatusCode == HttpStatusCode.Forbidden)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Starts RestartService.exe from the running folder with /restart, a quoted service name
        /// and the configured wait in whole seconds, so 12.6 s is passed as 13. If the file is
        /// missing, nothing happens beyond the debug log.
        /// </summary>
        private void RestartServer()
        {
            log.Info("Restart Valvavel Sync 10 service");
            string dir = conf.StorageSettings.GetFolder(FOLDERS.Running).FullName;
            FileInfo restart = new FileInfo(Path.Combine(dir, "RestartService.exe"));
            log.Debug($"Try to start process {restart.FullName}");
            if (restart.Exists)
            {
                ProcessStartInfo ps = new ProcessStartInfo(restart.FullName);
                ps.WorkingDirectory = dir;
                ps.Arguments = " /restart \"BelsaZa 10\" " + conf.ServerSettings.ServiceRestartWaitTime.TotalSeconds.ToString("0");
                ps.ErrorDialog = false;
                ps.RedirectStandardOutput = false;
                ps.RedirectStandardError = false;
                ps.RedirectStandardInput = false;
                ps.UseShellExecute = false;
                ps.CreateNoWindow = false;
                var process = new Process() { StartInfo = ps };
                process.Start();
            }
        }

        /// <summary>
        /// Sleeps in 100 ms steps so that Stop ends a long wait within about 100 ms instead of
        /// after the full interval.
        /// </summary>
        private void WaitUntil(DateTime dateTime)
        {
            while (run && DateTime.UtcNow < dateTime)
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Static and therefore shared by all coordinators; UpdateService writes it in the
        /// original.
        /// </summary>
        public static String ServiceName { get; set; }
        public static String ServiceVersion { get; set; }

        /// <summary>
        /// Called on every REGISTER pass. The flag, touched only by the loop thread, keeps the
        /// handler from being attached more than once.
        /// </summary>
        private void ConnectToEventsHub()
        {
            if (subscribedToServiceEvents)
            {
                return;
            }

            _publisherService.OnServiceEvent(new Action<ServiceEvent>(e =>
            {
                HandleEvent(e.EventType);
            }));
            subscribedToServiceEvents = true;
        }

        /// <summary>
        /// RegisterService sets this true after a successful save or create, and Run's error path
        /// reads it to choose between RUN and REGISTER.
        /// </summary>
        public bool IsRegistered
        {
            get;
            set;
        }

        /// <summary>
        /// Reads the same file that SaveService writes. Returns a new empty Service if the file is
        /// missing or cannot be read or parsed.
        /// </summary>
        private Service LoadService()
        {
            Service serviceObject = new Service();
            try
            {
                var fileInfo = new FileInfo(Path.Combine(ServerConfiguration.RunningDir, Valvavel.Utils.Constants.CONFIG_FOLDER, Constants.ConfigName + ".config"));
                if (fileInfo.Exists)
                {
                    string json = File.ReadAllText(fileInfo.FullName);
                    serviceObject = JsonConvert.DeserializeObject<Service>(json);
                }
            }
            catch (Exception e)
            {
                log.Warn("Failed to read serviceObject form disk.", e);
            }
            return serviceObject;
        }

        /// <summary>
        /// Holds the static lock so writes from several coordinators do not interleave. The file is
        /// replaced in full as UTF-8 and opened to all users; any failure is only logged.
        /// </summary>
        private void SaveService(Service service)
        {
            lock (_coordinatorLock)
            {
                try
                {
                    FileInfo configFile = new FileInfo(Path.Combine(ServerConfiguration.RunningDir, Valvavel.Utils.Constants.CONFIG_FOLDER, Constants.ConfigName + ".config"));
                    string json = JsonConvert.SerializeObject(service, Formatting.Indented);
                    File.WriteAllText(configFile.FullName, json, Encoding.UTF8);
                    Valvavel.Utils.Tools.Files.AllowAllUsersAccess(configFile);
                }
                catch (Exception e)
                {
                    log.Warn("Failed to write serviceObject to disk.", e);
                }
            }
        }
    }
}
