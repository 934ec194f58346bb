/*
 * Keeps one SignalR hub connection to the server's realtime endpoint alive and replays this
 * client's registrations onto it. SetupHubConnection must run before StartSignalRConnection. Setup
 * builds the connection and the "EventHub" proxy; start sends a bearer token, connects,
 * re-attaches every remembered handler and data source subscription, then launches a heartbeat
 * thread. The On... and ConnectDataSource calls record their arguments in lists, so the
 * registrations survive a reconnect, which always gets a fresh connection and proxy. The heartbeat
 * thread and the Error handler share _nextHeartBeat: a failed heartbeat tears the connection down
 * and rebuilds it through the same setup and start path, and Stop ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using log4net;
using Microsoft.AspNet.SignalR.Client;
using AldeVel.Models.Events;

namespace QuataVel.Communication
{
    public class SignalRManager
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SignalRManager));

        private IHubProxy _eventHubProxy;
        private HubConnection _hubConnection;

        /// <summary>
        /// Used only in the start log line; the post-increment logs 1 on the first start and 2 on
        /// the second.
        /// </summary>
        private int _startCount = 1;
        /// <summary>
        /// Cleared only by Stop; the heartbeat loop checks it before and after each one-second
        /// sleep.
        /// </summary>
        private bool _running = true;
        /// <summary>
        /// Due time of the next heartbeat in UTC. The first heartbeat falls due five minutes after
        /// construction; later due times are 30 minutes after a success, 45 minutes after a
        /// failure, or 5 seconds after a timeout error.
        /// </summary>
        private DateTime _nextHeartBeat = DateTime.UtcNow.AddMinutes(5);

        /// <summary>
        /// These lists outlive any one connection, and each successful start re-attaches their
        /// entries to the new proxy. Duplicates are kept and attached once per entry.
        /// </summary>
        private readonly List<Action<DataSourceEvent>> _onDataSourceEvents = new List<Action<DataSourceEvent>>();
        private readonly List<Action<ServiceEvent>> _onServiceEvents = new List<Action<ServiceEvent>>();
        private readonly List<Action<string, string, string>> _onResourceChanged = new List<Action<string, string, string>>();
        /// <summary>
        /// Each successful start sends these identifiers to the server again as ConnectDataSource;
        /// DisconnectDataSource removes one occurrence.
        /// </summary>
        private readonly List<string> _connectedDataSources = new List<string>();

        private string _identifier;
        private Func<string> _accessTokenProvider;
        private string _serviceRootUrl;

        /// <summary>
        /// False before setup, because the connection is null, and whenever the state is anything
        /// but Connected.
        /// </summary>
        public bool IsRealtimeConnectionReady => _hubConnection?.State == ConnectionState.Connected;

        /// <summary>
        /// Replaces the connection and proxy fields but keeps the handler and data source lists, so
        /// running it again during a reconnect loses no registrations.
        /// </summary>
        public void SetupHubConnection(string identifier, string serviceRootUrl, Func<string> accessTokenProvider)
        {
            var socketQueryData = new Dictionary<string, string> {{"Identifier", identifier}};
            // The hub path is appended to serviceRootUrl with no separator, so the root must end
            // in a slash; the identifier travels as query string data.
            _hubConnection = new HubConnection($"{serviceRootUrl}valvavelserver10/realtime", socketQueryData)
            {
                CookieContainer = new CookieContainer()
            };

            if (WebRequest.DefaultWebProxy != null)
            {
                _hubConnection.Proxy = WebRequest.DefaultWebProxy;
            }

            if (Log.IsDebugEnabled)
            {
                _hubConnection.TraceLevel = TraceLevels.All;
            }

            Log.Info($"Preparing for SignalR hub connection to url {serviceRootUrl}valvavelserver10/realtime");

            _eventHubProxy = _hubConnection.CreateHubProxy("EventHub");

            // These handlers are attached to the new connection only; the heartbeat reset disposes
            // the old connection before it calls setup again.
            _hubConnection.Closed += OnConnectionClosed;
            _hubConnection.Error += OnSignalRError;

            _identifier = identifier;
            _serviceRootUrl = serviceRootUrl;
            _accessTokenProvider = accessTokenProvider;
        }

        /// <summary>
        /// Requires SetupHubConnection first. The token provider is invoked on every start, so a
        /// reconnect sends a current token rather than the first one.
        /// </summary>
        public void StartSignalRConnection()
        {
            try
            {
                _hubConnection.Headers["Authorization"] = "Bearer " + _accessTokenProvider.Invoke();

                Log.Info($"Will now start SignalR connection for server connection ({_identifier}), startcount: {_startCount++}");

                // Blocks for up to five minutes. If that time runs out, Wait returns false without
                // throwing, so the state check below decides whether the start worked.
                _hubConnection.Start().Wait(TimeSpan.FromMinutes(5));

                Log.Info($"SignalR connection started for server connection ({_identifier})!");

                if (_hubConnection.State != ConnectionState.Connected)
                {
                    Log.Warn($"Failed to start signalr connection ({_identifier}), it is still {_hubConnection.State}");
                }
                else
                {
                    // Re-create event subscriptions after a reset
                    foreach (var onDataSourceEvent in _onDataSourceEvents.ToArray())
                    {
                        InternalOnDataSourceEvent(onDataSourceEvent);
                    }

                    foreach (var onServiceEvent in _onServiceEvents.ToArray())
                    {
                        InternalOnServiceEvent(onServiceEvent);
                    }

                    foreach (var onResourceChanged in _onResourceChanged.ToArray())
                    {
                        InternalOnResourceChanged(onResourceChanged);
                    }

                    foreach (var connectedDataSource in _connectedDataSources.ToArray())
                    {
                        InternalConnectDataSource(connectedDataSource);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warn($"Failed to start signalr connection ({_identifier}) with error: {e}");
            }
            finally
            {
                // Runs whether the start succeeded, failed or threw, so a failed start is retried
                // by the heartbeat reset once _nextHeartBeat falls due. Each call starts a new
                // thread.
                StartHeartbeat();
            }
        }

        public void Stop()
        {
            // Set before stopping, so the heartbeat loop exits at its next check, within about a
            // second.
            _running = false;
            _hubConnection?.Stop(TimeSpan.FromSeconds(10));
        }

        /// <summary>
        /// While connected the handler is attached to the current proxy at once; otherwise the
        /// next successful start attaches it with the others.
        /// </summary>
        public void OnDataSourceEvent(Action<DataSourceEvent> action)
        {
            _onDataSourceEvents.Add(action);
            if (IsRealtimeConnectionReady) InternalOnDataSourceEvent(action);
        }

        public void OnResourceChanged(Action<string, string, string> action)
        {
            _onResourceChanged.Add(action);
            if (IsRealtimeConnectionReady) InternalOnResourceChanged(action);
        }

        public void OnServiceEvent(Action<ServiceEvent> action)
        {
            _onServiceEvents.Add(action);
            if (IsRealtimeConnectionReady) InternalOnServiceEvent(action);
        }

        /// <summary>
        /// Unlike the On... methods, this calls the server at once, whatever the connection state.
        /// The identifier is recorded first, so a later successful start sends it again.
        /// </summary>
        public void ConnectDataSource(string identifier)
        {
            _connectedDataSources.Add(identifier);
            InternalConnectDataSource(identifier);
        }

        public void DisconnectDataSource(string identifier)
        {
            _connectedDataSources.Remove(identifier);
            InternalDisconnectDataSource(identifier);
        }

        /// <summary>
        /// Not recorded, so nothing here resends it after a reconnect; the returned task is not
        /// awaited.
        /// </summary>
        public void AddLogEvent(string resourceIdentifier, string message)
        {
            _eventHubProxy.Invoke("AddLogEvent", resourceIdentifier, message);
        }

        private void InternalConnectDataSource(string identifier)
        {
            _eventHubProxy.Invoke("ConnectDataSource", identifier);
        }

        private void InternalDisconnectDataSource(string identifier)
        {
            _eventHubProxy.Invoke("DisconnectDataSource", identifier);
        }

        /// <summary>
        /// On registers the handler for that hub method name on the current proxy only, which is
        /// why a new proxy needs the replay in StartSignalRConnection.
        /// </summary>
        private void InternalOnDataSourceEvent(Action<DataSourceEvent> action)
        {
            _eventHubProxy.On("AddDataSourceEvent", action);
        }

        private void InternalOnResourceChanged(Action<string, string, string> action)
        {
            _eventHubProxy.On("ResourceChanged", action);
        }

        private void InternalOnServiceEvent(Action<ServiceEvent> action)
        {
            _eventHubProxy.On("AddServiceEvent", action);
        }

        private void OnConnectionClosed()
        {
            Log.Info($"SignalR: On connection closed ({_identifier})");
        }

        /// <summary>
        /// A timeout moves the next heartbeat to five seconds from now. The heartbeat thread then
        /// probes the connection within about six seconds and resets it if the probe fails; other
        /// errors are only logged.
        /// </summary>
        private void OnSignalRError(Exception e)
        {
            if (e is TimeoutException)
            {
                // Trigger a reconnect after this timeout
                _nextHeartBeat = DateTime.UtcNow.AddSeconds(5);
            }

            Log.Warn($"Got SignalR connection error: Connection down ({_identifier})");
            Log.Debug("", e);
        }

        private void StartHeartbeat()
        {
            // Polls once per second and reads the current proxy field again on each pass.
            var heartbeatThread = new Thread(a =>
            {
                while (_running)
                {
                    try
                    {
                        Thread.Sleep(1000);

                        if (!_running)
                        {
                            break;
                        }

                        // After a success the due time moves 30 minutes ahead, so with nothing
                        // else changing the next probe comes 30 minutes later.
                        if (_nextHeartBeat < DateTime.UtcNow)
                        {
                            try
                            {
                                // Waits with no timeout for the server's reply; a failed invoke
                                // throws out of Wait and leads to the reset below.
                                _eventHubProxy.Invoke("Heartbeat", "bipbop").Wait();
                                Log.Debug($"Server connection heartbeat success ({_identifier})");

                                // After X minutes do another full reconnect anyway
                                _nextHeartBeat = DateTime.UtcNow.AddMinutes(30);
                            }
                            catch (Exception)
                            {
                                Log.Debug($"Heartbeat failed, will reset connection ({_identifier})");

                                // Don't do a second full reconnect for another 15 minutes (if another error is encountered below)
                                _nextHeartBeat = DateTime.UtcNow.AddMinutes(45);

                                // The old connection is stopped and disposed first, because setup
                                // replaces this manager's connection and proxy.
                                if (_hubConnection != null)
                                {
                                    _hubConnection.Stop(TimeSpan.FromMinutes(1));
                                    _hubConnection.Dispose();
                                    _hubConnection = null;
                                }

                                // Rebuilds from the values saved by the earlier setup, so the same
                                // identifier, root and token provider are used.
                                SetupHubConnection(_identifier, _serviceRootUrl, _accessTokenProvider);
                                StartSignalRConnection();
                                // StartSignalRConnection has just started a new heartbeat thread,
                                // so this one ends here and leaves a single loop running.
                                break;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Debug($"Failed to send heartbeat for connection ({_identifier}) with error: {e}");
                        // Errors outside the heartbeat call, such as those from the reset itself,
                        // push the next attempt 45 minutes out instead of retrying every second.
                        _nextHeartBeat = DateTime.UtcNow.AddMinutes(45);
                    }
                }
            });

            // A background thread, so the loop never keeps the process from exiting.
            heartbeatThread.IsBackground = true;
            heartbeatThread.Start();
        }
    }
}
