/*
 * Wraps one client connection to a server: a data client rooted at the server's "/api" path
 * handles resource reads, writes and server tasks, and a SignalR hub connection carries realtime
 * events. The constructor fills a per-type table of OData $expand strings, and the `GetResource`,
 * `CreateResource` and registration methods append these to queries. `Start` or `StartOld` must
 * run before almost any other member: they store credentials, create the data client and hub
 * connection, and usually start SignalR. `StartSignalRConnection` fetches a bearer token through
 * `Authorize`, and `SetBearerToken` pushes that one cached token to both the data client and the
 * hub headers. After each SignalR start attempt a heartbeat thread watches the hub; on failure it
 * rebuilds the hub and replays the stored event handlers and player and data-source subscriptions.
 * `Stop` ends the heartbeat and shuts both connections down.
 */
using log4net;
using Microsoft.AspNet.SignalR.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Net;
using System.Net.Http;
using AldeVel.Models;
using AldeVel.Models.Base;
using AldeVel.Models.Profiles;
using System.Diagnostics;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using AldeVel.Models.Events;
using AldeVel.Models.Playlist;
using AldeVel.Models.Status;
using AldeVel.Models.Feeds;
using AldeVel.Models.Settings;
using AldeVel.Entities;

namespace Valvavel.Utils.Client
{
    /// <summary>
    /// Most members delegate directly to the data client and add only argument checks, expand
    /// strings or logging. The realtime members work through the current hub proxy, which is
    /// replaced whenever the heartbeat rebuilds the connection.
    /// </summary>
    public class ServerConnection : Contracts.Server.IServerConnection, IServerAuthentication
    {
        /// <summary>
        /// Static, so one logger is shared by every connection instance; messages include
        /// `_connectionName` to tell instances apart.
        /// </summary>
        private static ILog log = LogManager.GetLogger(typeof(ServerConnection));
        /// <summary>
        /// Static and shared by all instances for the token requests and `GetServerSettings`. Its
        /// handler does not send the process's default Windows credentials.
        /// </summary>
        private static HttpClient _httpClient = new HttpClient(new HttpClientHandler()
        {
            UseDefaultCredentials = false
        });
        /// <summary>
        /// Null until `Start` or `StartOld` runs, so calling any delegating member before then
        /// throws a NullReferenceException. `SetBearerToken` also locks on this object.
        /// </summary>
        protected QuataVel _odataClient;
        /// <summary>
        /// Replaced by `SetupHubConnection` on each rebuild and set to null by `Stop` and during
        /// heartbeat recovery, so readers must allow for null.
        /// </summary>
        protected HubConnection _hubConnection = null;
        /// <summary>
        /// Proxy for the hub named "EventHub" on the current `_hubConnection`; every `Invoke` and
        /// `On` call in this class goes through it, and it is recreated along with the connection.
        /// </summary>
        private IHubProxy _eventHubProxy;
        /// <summary>
        /// Set only at the end of a `Start` or `StartOld` call that did not throw; it does not mean
        /// SignalR is connected (see `IsRealtimeConnectionReady`).
        /// </summary>
        private bool _connectionReady = false;
        private Uri _serviceRoot = null;
        /// <summary>
        /// Maps an entity type to the query fragment used when a full expand is requested. Indexing
        /// with a type that was not added throws KeyNotFoundException, so each type used with
        /// fullExpand = true needs an entry here.
        /// </summary>
        private Dictionary<Type, string> _fullExpands = new Dictionary<Type, string>();
        /// <summary>
        /// True means `Start` does not open SignalR; `StartSignalRConnection` clears it once the
        /// hub start call returns. `AddLogEvent` sends nothing while it is true.
        /// </summary>
        private bool _delaySignalRStart = false;
        protected string _connectionName = "";
        /// <summary>
        /// Passed to the data client. When true, the hub connection uses no proxy instead of the
        /// system default proxy.
        /// </summary>
        protected bool isInternalConnection = false;
        /// <summary>
        /// Only ever set to 1 or 2 here, by `UsePreviousApiVersion` and `UseLatestApiVersion`,
        /// which also send it to the data client as a request header.
        /// </summary>
        protected int _apiVersion = 1;

        /// <summary>
        /// `connectionTimeout` defaults to 30 minutes and is only applied when `Start` or
        /// `StartOld` builds the data client. Building the expand table here means each instance
        /// has its own copy; `Dictionary.Add` would throw if a type were listed twice.
        /// </summary>
        public ServerConnection(string connectionName, bool delaySignalRStart = false, TimeSpan? connectionTimeout = null)
        {
            _connectionName = connectionName;
            _delaySignalRStart = delaySignalRStart;
            // A null timeout falls back to 30 minutes, the same value as the field initializer.
            if (connectionTimeout == null)
            {
                _connectionTimeout = new TimeSpan(0, 30, 0);
            }
            else
            {
                _connectionTimeout = connectionTimeout.Value;
            }

            // Nested $expand clauses in parentheses pull in related entities several levels deep
            // in one request; here Player → Screens → ScreenLayers → Trigger → Settings.
            _fullExpands.Add(typeof(Player), "$expand=PlayerProfile,MediaServer,RenderProperties,Settings,MetaData,Screens($expand=ScreenLayout($expand=RenderProperties,Theme($expand=Settings)),RenderProperties,FallbackImage,ScreenLayers($expand=Layer,LayerProfile,RenderProperties,Trigger($expand=Settings),TouchTrigger($expand=Settings)))");
            _fullExpands.Add(typeof(Layer), "$expand=Media,Groups,ScreenLayouts,LayerProfile,RenderProperties,Trigger,Thumbnail");
            _fullExpands.Add(typeof(Group), "$expand=Users,Screens,ScreenFolders,Layers,Triggers,Feeds,MemberOf,Members,TagFilters,TemplateDatasources,MediaFolders");
            // Booking expands its Revisions, and each revision expands back to its Booking, so the
            // response holds a cycle through the booking data.
            _fullExpands.Add(typeof(Booking), "$expand=Revisions($expand=Booking),Settings,BookingEffectMedia,Layers,Screens,ScreenFolders,MediaBookings($expand=MediaBookingElements($expand=Media,Settings))");
            _fullExpands.Add(typeof(Screen), "$expand=Groups,ScreenLayers($expand=Layer),ScreenLayout,RenderProperties,Folder,Player,UsedChannels");
            _fullExpands.Add(typeof(Service), "$expand=Plugins($expand=Settings),Roles($expand=Settings),Players,DataSources,Settings,MetaData");
            _fullExpands.Add(typeof(Media), "$expand=Folder,Children,DefaultSettings,MetaData,UsedMedia,MediaUsedBy,SmartData,TemplateTheme,TemplateDatasources,UsedChannels");
            _fullExpands.Add(typeof(SiteTheme), "$expand=LogoImage,Settings");
            _fullExpands.Add(typeof(Site), "$expand=SiteProfile,Parent,Theme,Settings,SiteProfiles,SiteThemes,Licenses,Services,Triggers,PlayerProfiles,Users,Screens,Layers,Players,ScreenLayouts,UserProfiles,Folders,DefaultTemplateTheme");
            _fullExpands.Add(typeof(User), "$expand=UserProfile,PrivateGroup,PrivateFolder,Groups,Settings,ActiveSite");
            _fullExpands.Add(typeof(ScreenLayout), "$expand=Screens,ScreenLayoutLayers($expand=LayerProfile,Trigger,DefaultChannel,Layer($expand=DirectMedia),RenderProperties),RenderProperties,Theme");
            _fullExpands.Add(typeof(SiteProfile), "$expand=Sites,Settings");
            _fullExpands.Add(typeof(PlayerProfile), "$expand=Players,Settings");
            _fullExpands.Add(typeof(UserProfile), "$expand=Users,Settings,Permissions");
            _fullExpands.Add(typeof(Trigger), "$expand=Groups,ScreenTriggers,Screen");
            _fullExpands.Add(typeof(Feed), "$expand=Groups,Settings,Data($expand=Media),LogoImage");
            _fullExpands.Add(typeof(FeedEntry), "$expand=Feed,Media");
            _fullExpands.Add(typeof(MobileApp), "$expand=Settings,MetaData,User");
            _fullExpands.Add(typeof(ScreenLayoutTheme), "$expand=LogoImage,Settings,SpriteSheet,Background,Font");
            _fullExpands.Add(typeof(DataSource), "$expand=MediaLibraryFolder,Service,Settings,User,Feed");
            _fullExpands.Add(typeof(MediaFolder), "$expand=Groups,FolderMediaItem,Parent,Folders,Media($expand=Children),FolderPermissions($expand=Group)");
            _fullExpands.Add(typeof(ScreenFolder), "$expand=Parent,Folders,Screens,Groups,PlayerSettings,FallbackImage");
            // Types mapped to an empty string have no related entities expanded, but they must
            // still be listed so the indexer lookup does not throw.
            _fullExpands.Add(typeof(DevApp), "");
            _fullExpands.Add(typeof(EmailTemplate), "");
            _fullExpands.Add(typeof(Tag), "");
            _fullExpands.Add(typeof(TagFilter), "$expand=Groups,Bookings");
            _fullExpands.Add(typeof(TemplateTheme), "$expand=LightLogoImage,DarkLogoImage,Settings,Background,Fonts($expand=Font)");
            _fullExpands.Add(typeof(TemplateDatasource), "$expand=Settings,Groups");
            log.Info($"New server connection ({_connectionName}) created (delay signalr start={delaySignalRStart})");
        }

        /// <summary>
        /// Passes straight to the data client, so it requires a prior `Start` or `StartOld`.
        /// </summary>
        public void AddPrivateLabel<T>(int resourceId, string label) where T : ILabelResource
        {
            _odataClient.AddPrivateLabel<T>(resourceId, label);
        }

        public bool IsConnectionReady
        {
            get { return _connectionReady; }
        }

        /// <summary>
        /// The null-conditional makes this false while `_hubConnection` is null (after `Stop` or
        /// during a heartbeat rebuild), because null never equals Connected.
        /// </summary>
        public bool IsRealtimeConnectionReady
        {
            get { return _hubConnection?.State == ConnectionState.Connected; }
        }

        /// <summary>
        /// One cookie container is shared by the data client and every hub connection built by
        /// `SetupHubConnection`, so cookies survive a hub rebuild.
        /// </summary>
        private CookieContainer _cookies = new CookieContainer();
        protected string _identifier = null;
        private string _username = null;
        private string _password = null;
        protected string _url = null;
        protected string _identityUrl = null;
        private string _clientId = null;
        private string _clientSecret = null;
        private string _grantType = null;
        private string _scope = null;
        /// <summary>
        /// The constructor always overwrites this initializer, either with the caller's value or
        /// the same 30-minute default.
        /// </summary>
        private TimeSpan _connectionTimeout = new TimeSpan(0, 30, 0);
        /// <summary>
        /// Kept in a field so a value set through `UseRateLimit` before `Start` is applied when the
        /// data client is created.
        /// </summary>
        protected bool _useRateLimiter = true;
        public string Url
        {
            get { return _url; }
        }
        public string IdentityUrl
        {
            get { return _identityUrl; }
        }

        /// <summary>
        /// Sets up the connection for the password grant with the fixed scope "api". Because
        /// `_grantType` becomes "password", `Authorize` later uses `AuthorizeInternalOld`, which
        /// also sends the username and password. Any exception is logged and rethrown, and
        /// `_connectionReady` then stays false.
        /// </summary>
        public void StartOld(string identifier, string url, string username, string password, string clientId, string clientSecret, string identityUrl)
        {
            try
            {
                _url = url;
                _identifier = identifier;
                _serviceRoot = new Uri(url + "/api");

                _username = username;
                _password = password;
                _grantType = "password";
                _scope = "api";
                _clientId = clientId;
                _clientSecret = clientSecret;
                _identityUrl = identityUrl;

                // A null or empty identifier is only logged; setup carries on and the hub query
                // string then holds that value.
                if (string.IsNullOrEmpty(identifier))
                {
                    log.Error($"Identifier cannot be null for server connection ({_connectionName})");
                }

                // The data client must exist before `StartSignalRConnection`, because that method
                // authorizes and `SetBearerToken` locks on and updates this client.
                _odataClient = new QuataVel(this, new QuataVelSettings(_serviceRoot, _connectionTimeout), _cookies, isInternalConnection);
                _odataClient.UseRateLimit(_useRateLimiter);
                // The hub connection is always built, even when its start is delayed, so
                // `StartSignalRConnection` can be called later on the same object.
                SetupHubConnection();

                if (!_delaySignalRStart)
                {
                    StartSignalRConnection();
                }
                else
                {
                    log.Info($"Will delay start of SignalR connection for this server connection ({_connectionName})");
                }
                // Marked ready even when SignalR was delayed or failed to connect, because
                // `StartSignalRConnection` logs and swallows its own errors.
                _connectionReady = true;
                log.Info($"SignalR connection ({_connectionName}) ready");
            }
            catch (Exception e)
            {
                log.Warn($"Failed to setup server connection ({_connectionName}) with error: {e}");
                throw;
            }
        }

        /// <summary>
        /// Client-credentials setup: no username or password is stored, and the grant type
        /// "client_credentials" makes `UseNewAuthorization` true. Note that the parameter order
        /// differs from `StartOld`. Otherwise the steps match `StartOld`: the data client comes
        /// first, then the hub, then the optional SignalR start.
        /// </summary>
        public void Start(string identifier, string clientId, string clientSecret, string scope, string identityUrl, string url)
        {
            try
            {
                _url = url;

                _clientId = clientId;
                _clientSecret = clientSecret;
                _grantType = "client_credentials";
                _scope = scope;

                _identifier = identifier;
                _identityUrl = identityUrl;
                _serviceRoot = new Uri(url + "/api");

                if (string.IsNullOrEmpty(identifier))
                {
                    log.Error($"Identifier cannot be null for server connection ({_connectionName})");
                }

                _odataClient = new QuataVel(this, new QuataVelSettings(_serviceRoot, _connectionTimeout), _cookies, isInternalConnection);
                _odataClient.UseRateLimit(_useRateLimiter);
                SetupHubConnection();

                if (!_delaySignalRStart)
                {
                    StartSignalRConnection();
                }
                else
                {
                    log.Info($"Will delay start of SignalR connection for this server connection ({_connectionName})");
                }
                _connectionReady = true;
                log.Info($"SignalR connection ({_connectionName}) ready");
            }
            catch (Exception e)
            {
                log.Warn($"Failed to setup server connection ({_connectionName}) with error: {e}");
                throw;
            }
        }

        /// <summary>
        /// All these setters forward to the data client, which must already exist.
        /// </summary>
        public void UseRequestActiveSite()
        {
            _odataClient.UseRequestActiveSite();
        }

        /// <summary>
        /// Sets version 1 both locally and as the data client's request header;
        /// `UseLatestApiVersion` does the same with 2.
        /// </summary>
        public void UsePreviousApiVersion()
        {
            _apiVersion = 1;
            _odataClient.SetApiVersionRequestHeader(_apiVersion);
        }

        public void UseLatestApiVersion()
        {
            _apiVersion = 2;
            _odataClient.SetApiVersionRequestHeader(_apiVersion);
        }

        public void ImpersonateUser(int userId)
        {
            _odataClient.ImpersonateUser(userId);
        }

        public void RemoveImpersonatedUser()
        {
            _odataClient.RemoveImpersonatedUser();
        }

        /// <summary>
        /// Can be called before `Start`: the value is kept in `_useRateLimiter` and applied when
        /// the data client is created. After `Start` it also reaches the existing client at once.
        /// </summary>
        public void UseRateLimit(bool value)
        {
            _useRateLimiter = value;
            if (_odataClient != null)
            {
                _odataClient.UseRateLimit(value);
            }
        }

        /// <summary>
        /// After this call the data client sends a header that asks the server not to raise
        /// resource events for its requests; nothing here turns it back off.
        /// </summary>
        public void SkipResourceEvents()
        {
            _odataClient.SetIgnoreEventsRequestHeader(true);
        }

        /// <summary>
        /// Creates a fresh hub connection and proxy but registers no event handlers or
        /// subscriptions; `StartSignalRConnection` adds those after connecting. It is called by
        /// both start methods and by the heartbeat rebuild.
        /// </summary>
        private void SetupHubConnection()
        {
            _hubConnection = new HubConnection(_url + "/valvavelserver10/realtime", new Dictionary<string, string> { { "Identifier", _identifier } });
            _hubConnection.CookieContainer = _cookies;
            if (!isInternalConnection)
            {
                // Non-internal connections use the system default proxy when one is set; if none
                // is set, the hub keeps its own default.
                if (WebRequest.DefaultWebProxy != null)
                {
                    _hubConnection.Proxy = WebRequest.DefaultWebProxy;
                }
            }
            else
            {
                _hubConnection.Proxy = null;
            }

            // Full SignalR client tracing is turned on only when debug logging is on for this
            // logger.
            if (log.IsDebugEnabled)
            {
                _hubConnection.TraceLevel = TraceLevels.All;
            }

            log.Info($"Preparing for SignalR hub connection ({_connectionName}) to url {_url}/valvavelserver10/realtime");
            // The SignalR client needs hub proxies created before the connection starts, so this
            // must come before any `Start` call on `_hubConnection`.
            _eventHubProxy = _hubConnection.CreateHubProxy("EventHub");
            // Closed only logs. Error shortens the wait before the next heartbeat on timeouts, and
            // the heartbeat does the actual recovery.
            _hubConnection.Closed += () => OnConnectionClosed();
            _hubConnection.Error += (e) => OnSignalRError(e);
        }

        /// <summary>
        /// Authorizes, starts the hub, and, if the hub reaches Connected, replays every stored
        /// handler and subscription onto the new proxy. Errors are logged, not thrown. The finally
        /// block always starts a new heartbeat thread, so each call, including the heartbeat's own
        /// rebuild, leaves a heartbeat running.
        /// </summary>
        public void StartSignalRConnection()
        {
            try
            {
                try
                {
                    // Make sure the Authorization header is set
                    Authorize();

                    // `_startCount++` is a post-increment, so the first attempt logs 1, the next
                    // 2, and so on.
                    log.Info($"Will now start SignalR connection for server connection ({_connectionName}), startcount: {_startCount++}");
                    // `Wait` takes milliseconds, so this waits up to 300 seconds. On timeout it
                    // returns false without throwing, and the State check below reports it. A
                    // faulted start throws AggregateException, which the catch below logs.
                    _hubConnection.Start().Wait(300 * 1000);
                    // Cleared once the start call returns, whether or not the hub connected, so
                    // `AddLogEvent` begins invoking from here on.
                    _delaySignalRStart = false;
                    log.Info($"SignalR connection started for server connection ({_connectionName})!");

                    if (_hubConnection.State != ConnectionState.Connected)
                    {
                        log.Warn($"Failed to start signalr connection ({_connectionName}), it is still {_hubConnection.State.ToString()}");
                    }
                    else
                    {
                        // Handlers bound to an earlier proxy belong to a discarded connection, so
                        // all stored handlers are bound again here. `ToArray` takes a snapshot so
                        // that adding a handler during the replay cannot break the enumeration.
                        foreach (var playerEventAction in _onPlayerEvents.ToArray())
                        {
                            InternalOnPlayerEvent(playerEventAction);
                        }

                        foreach (var dataSourceEventAction in _onDataSourceEvents.ToArray())
                        {
                            InternalOnDataSourceEvent(dataSourceEventAction);
                        }

                        foreach (var serviceEventAction in _onServiceEvents.ToArray())
                        {
                            InternalOnServiceEvent(serviceEventAction);
                        }

                        foreach (var resourceChangedAction in _onResourceChanged.ToArray())
                        {
                            InternalOnResourceChanged(resourceChangedAction);
                        }

                        // Re-sends the server-side listener subscriptions, which a new hub
                        // connection does not carry over. Duplicate identifiers in the lists are
                        // sent once per entry.
                        foreach (var playerId in _connectedPlayers.ToArray())
                        {
                            InternalConnectPlayer(playerId);
                        }

                        foreach (var identifier in _connectedDataSources.ToArray())
                        {
                            InternalConnectDataSource(identifier);
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Warn($"Failed to start signalr connection ({_connectionName}) with error: {e}");
                }
            }
            finally
            {
                // Always start a heartbeat to try reconnect if SignalR connection fails to start
                StartHeartbeat();
            }
        }

        /// <summary>
        /// Updates the cached token, the data client and the hub's Authorization header together
        /// under the data client's lock. Any failure is logged and swallowed; for example, a null
        /// `_hubConnection` throws after the data client already holds the new token.
        /// </summary>
        protected void SetBearerToken(TokenResponse tokenResponse, bool updateExpire = true)
        {
            try
            {
                lock (_odataClient)
                {
                    _accessTokenModel = tokenResponse;
                    _odataClient.SetBearerToken(tokenResponse);
                    // SignalR sends hub headers with its transport requests, so the header has to
                    // be in place before `_hubConnection.Start`; `StartSignalRConnection`
                    // authorizes first for this reason.
                    _hubConnection.Headers["Authorization"] = "Bearer " + tokenResponse.AccessToken;
                }
            }
            catch (Exception e)
            {
                log.Warn($"Failed to set bearer token with error: {e}");
            }
        }

        /// <summary>
        /// Reloads the entity by its Id with the full expand for T, so it returns the server's
        /// current copy, not the instance passed in.
        /// </summary>
        public virtual T GetResource<T>(T resource) where T : Entity
        {
            return GetResource<T>(resource.Id);
        }

        /// <summary>
        /// With fullExpand, any `query` argument is ignored and the mapped expand is used. For
        /// example, `GetResource&lt;Layer&gt;(7)` requests id 7 with
        /// "?$expand=Media,Groups,ScreenLayouts,LayerProfile,RenderProperties,Trigger,Thumbnail".
        /// Without fullExpand, `query` is passed through unchanged and may be null.
        /// </summary>
        public virtual T GetResource<T>(int id, bool fullExpand = true, string query = null)
        {
            if (fullExpand)
            {
                var expand = _fullExpands[typeof(T)];
                return _odataClient.GetResource<T>(id, $"?{expand}");
            }
            else
            {
                return _odataClient.GetResource<T>(id, query);
            }
        }

        /// <summary>
        /// Looks up by identifier, not by key: id 0 is passed and the identifier goes into the
        /// query string, followed by the expand when requested. The identifier is inserted as
        /// given, without URL encoding.
        /// </summary>
        public virtual T GetResource<T>(string identifier, bool fullExpand = true)
        {
            if (fullExpand)
            {
                var expand = _fullExpands[typeof(T)];
                return _odataClient.GetResource<T>(0, $"?identifier={identifier}&{expand}");
            }
            else
            {
                return _odataClient.GetResource<T>(0, $"?identifier={identifier}");
            }
        }


        /// <summary>
        /// Same query building as the identifier overload of `GetResource`, but routed to the data
        /// client's public-resource call.
        /// </summary>
        public T GetPublicResource<T>(string identifier, bool fullExpand = true)
        {
            if (fullExpand)
            {
                var expand = _fullExpands[typeof(T)];
                return _odataClient.GetPublicResource<T>(0, $"?identifier={identifier}&{expand}");
            }
            else
            {
                return _odataClient.GetPublicResource<T>(0, $"?identifier={identifier}");
            }
        }

        public List<T> GetResources<T>(string query = null)
        {
            return _odataClient.GetResources<T>(query);
        }

        public long? GetResourcesCount<T>(string query = null)
        {
            return _odataClient.GetResourcesCount<T>(query);
        }

        /// <summary>
        /// Only new entities (Id 0) are accepted. With fullExpand the call costs two requests: a
        /// create using `queryString`, then a reload by the new Id with the mapped expand, since
        /// `queryString` applies only to the create. A null create result is returned as-is,
        /// without the reload.
        /// </summary>
        public T CreateResource<T>(T resource, bool fullExpand = true, string queryString = "")
            where T : Entity
        {
            if (resource.Id != 0)
            {
                throw new Exception("Use UpdateResource to update an existing resource");
            }

            if (fullExpand)
            {
                var newResource = _odataClient.CreateResource<T>(resource, queryString);
                if (newResource == null) return newResource;

                var expand = _fullExpands[typeof(T)];
                return _odataClient.GetResource<T>(newResource.Id, $"?{expand}");
            }
            else
            {
                return _odataClient.CreateResource(resource, queryString);
            }
        }

        /// <summary>
        /// Same Id guard as `UpdateResource`, but always sends an empty query string.
        /// </summary>
        public void UpdateResourceSettings<T>(T resource) where T : Entity
        {
            if (resource.Id == 0)
            {
                throw new Exception("Use CreateResource to create a new resource");
            }

            _odataClient.UpdateResource(resource, "");
        }

        public void UpdateResource<T>(T resource, string queryString = "") where T : Entity
        {
            if (resource.Id == 0)
            {
                throw new Exception("Use CreateResource to create a new resource");
            }

            _odataClient.UpdateResource(resource, queryString);
        }

        /// <summary>
        /// Chooses create or update from the Id. On create it skips the full-expand reload, and
        /// because this method returns nothing, the server's copy of the new entity is not passed
        /// back to the caller.
        /// </summary>
        public void SaveResource<T>(T resource, string queryString = "") where T : Entity
        {
            if (resource.Id == 0)
            {
                CreateResource(resource, false, queryString);
            }
            else
            {
                UpdateResource(resource, queryString);
            }
        }

        public void MoveResource<T>(int resourceId, int moveToId) where T : Entity
        {
            _odataClient.MoveResource<T>(resourceId, moveToId);
        }

        /// <summary>
        /// Behaves the same as `UpdateResource` with an empty query string, including its Id-0
        /// check.
        /// </summary>
        public void SaveResourceSettings<T>(T resource) where T : Entity
        {
            UpdateResource(resource);
        }

        /// <summary>
        /// The force flag is passed only when true; otherwise the data client's overload without a
        /// force argument is called.
        /// </summary>
        public bool DeleteResource<T>(int id, bool force = false)
        {
            if (force)
            {
                return _odataClient.DeleteResource<T>(id, force);
            }
            else
            {
                return _odataClient.DeleteResource<T>(id); ;
            }
        }

        /// <summary>
        /// Never forces and uses only the entity's Id.
        /// </summary>
        public bool DeleteResource<T>(T resource) where T : Entity
        {
            return _odataClient.DeleteResource<T>(resource.Id);
        }
        /// <summary>
        /// Plain GET to the given URL using the shared static HttpClient, blocking on `.Result`. A
        /// non-success status is logged and returns null. A blank URL throws ArgumentException
        /// before the try, so that exception is not wrapped. Any later exception is rethrown as a
        /// plain Exception that keeps only the original message.
        /// </summary>
        public string GetServerSettings(string playerUrl)
        {

            if (string.IsNullOrWhiteSpace(playerUrl)) throw new ArgumentException("Player URL is required.", nameof(playerUrl));

            try
            {
                var response = _httpClient.GetAsync(playerUrl).Result;

                if (!response.IsSuccessStatusCode)
                {
                    log.Warn($"Failed to get server settings by url {playerUrl} with error: {response.ReasonPhrase}");
                    return null;
                }

                string responseData = response.Content.ReadAsStringAsync().Result;

                return responseData;
            }
            catch (Exception e)
            {
                throw new Exception($"Error fetching server settings: {e.Message}");
            }
        }

        public virtual void PromoteToPrimary(string identifier)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Fetches every PlayerType and filters by Module in memory with ordinal string equality,
        /// so "abc" does not match "ABC".
        /// </summary>
        public List<PlayerType> GetPlayerTypes(string module)
        {
            return GetResources<PlayerType>().Where((a) => a.Module == module).ToList();
        }
        #region HeartBeat


        /// <summary>
        /// Upserts a device by its Identifier. A lookup with the full expand decides the path. If
        /// nothing is found, the device is created and reloaded by its new Id. If one is found, its
        /// Id is copied onto `registerDevice` (which changes the caller's object), the device is
        /// updated, and it is reloaded by identifier. Either way the caller gets the fully expanded
        /// server copy.
        /// </summary>
        public T RegisterDevice<T>(T registerDevice) where T : AldeVel.Models.Base.Device
        {
            var res = _odataClient.GetResource<T>(0,
                $"?identifier={registerDevice.Identifier}&{_fullExpands[typeof(T)]}");
            if (res == null)
            {
                var newplayer = _odataClient.CreateResource<T>(registerDevice, "");
                res = _odataClient.GetResource<T>(newplayer.Id, $"?{_fullExpands[typeof(T)]}");
            }
            else
            {
                registerDevice.Id = res.Id;
                _odataClient.UpdateResource(registerDevice, "");

                // This overload defaults to fullExpand = true, so the reload uses the same expand
                // string as the first lookup.
                res = GetResource<T>(registerDevice.Identifier);
            }

            return res;
        }

        /// <summary>
        /// The three `Register*` wrappers for devices all follow the upsert flow of
        /// `RegisterDevice` for their own type.
        /// </summary>
        public Service RegisterService(Service regServer)
        {
            return RegisterDevice<Service>(regServer);
        }

        public Player RegisterPlayer(Player registerPlayer)
        {
            return RegisterDevice<Player>(registerPlayer);
        }

        /// <summary>
        /// Screen registration, pre-registration and batch registration go directly to the data
        /// client and do not use `RegisterDevice`'s lookup-then-upsert flow.
        /// </summary>
        public Screen RegisterScreen(Player player, Screen screen)
        {
            return _odataClient.RegisterScreen(player, screen);
        }

        public Screen PreRegisterScreen(Screen screen, string serialNumber)
        {
            return _odataClient.PreRegisterScreen(screen, serialNumber);
        }

        public Screen ConnectPreregisteredScreen(int screenId, string code)
        {
            return _odataClient.ConnectPreregisteredScreen(screenId, code);
        }

        public T BatchRegisterScreens<T>(object requestPayload)
        {
            return _odataClient.BatchRegisterScreens<T>(requestPayload);
        }

        public MobileApp RegisterApp(MobileApp registerMobileApp)
        {
            return RegisterDevice<MobileApp>(registerMobileApp);
        }

        /// <summary>
        /// Returns the data client's segments unchanged for the given player and time window.
        /// </summary>
        public virtual List<PlaylistSegment> GetSegmentedPlaylist(string playerIdentifier, DateTimeOffset startTime, DateTimeOffset endTime, string extra = null)
        {
            var segments = _odataClient.GetSegmentedPlaylist(playerIdentifier, startTime, endTime, extra);

            return segments;
        }

        /// <summary>
        /// The booking queries all pass their id lists and time ranges straight to the data client;
        /// the only default here is null for the optional lists of `GetBookingOccurrences`.
        /// </summary>
        public List<BookingOccurrence> GetLayerBookingSegments(List<int> layerIds, DateTimeOffset startTime, DateTimeOffset endTime)
        {
            return _odataClient.GetLayerBookingSegments(layerIds, startTime, endTime);
        }

        public List<Booking> GetLayerBookings(List<int> layerIds, List<int> screenIds, List<int> screenFolderIds, List<int> tagFilterIds)
        {
            return _odataClient.GetLayerBookings(layerIds, screenIds, screenFolderIds, tagFilterIds);
        }
        public List<BookingOccurrence> GetBookingOccurrences(DateTime start, DateTime end, List<int> layerIds, List<int> screenIds = null, List<int> screenFolderIds = null, List<int> tagFolderIds = null)
        {
            return _odataClient.GetBookingOccurrences(start, end, layerIds, screenIds, screenFolderIds, tagFolderIds);
        }

        public List<BookingOccurrence> GetTagFilterBookingSegments(List<int> tagFilterIds, DateTimeOffset startTime, DateTimeOffset endTime)
        {
            return _odataClient.GetTagFilterBookingSegments(tagFilterIds, startTime, endTime);
        }

        public virtual List<Trigger> GetPlayerTriggers(string playerIdentifier)
        {
            throw new NotImplementedException();
        }

        public virtual List<GlobalState> GetPlayerGlobalStates(string playerIdentifier)
        {
            throw new NotImplementedException();
        }

        public virtual void SetPlayerGlobalState(string playerIdentifier, string globalStateIdentifier, bool value)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reads the data sources related to the Service found by identifier (id 0 plus an
        /// identifier query), expanding three navigation properties. `nameof` keeps the expand
        /// names in step with the DataSource property names.
        /// </summary>
        public List<DataSource> GetServiceDataSources(string identifier)
        {
            return _odataClient.GetRelatedResources<Service, DataSource>(0, $"?identifier={identifier}&$expand={nameof(DataSource.MediaLibraryFolder)},{nameof(DataSource.User)},{nameof(DataSource.Settings)}");
        }

        /// <summary>
        /// A TimeoutException moves the next heartbeat to 5 seconds from now, so the heartbeat
        /// loop, which checks once per second, probes the hub within about 6 seconds and rebuilds
        /// it if the probe fails. Other errors are only logged.
        /// </summary>
        private void OnSignalRError(Exception e)
        {
            if (e is TimeoutException)
            {
                _nextHeartBeat = DateTime.UtcNow.AddSeconds(5);
            }
            log.Warn($"Got SignalR connection error: Connection down ({_connectionName}) ");
            log.Debug("", e);
        }

        /// <summary>
        /// Only logs; reconnecting after a close is left to the heartbeat loop.
        /// </summary>
        internal void OnConnectionClosed()
        {
            log.Info($"SignalR: On connection closed ({_connectionName})");
        }

        /// <summary>
        /// Used only in the start log message.
        /// </summary>
        private int _startCount = 1;
        /// <summary>
        /// Cleared by `Stop`; the heartbeat loop checks it each second and before acting.
        /// </summary>
        private bool _running = true;
        /// <summary>
        /// Set when the instance is created, so the first heartbeat is sent no sooner than 5
        /// minutes after construction unless `OnSignalRError` moves it earlier.
        /// </summary>
        private DateTime _nextHeartBeat = DateTime.UtcNow.AddMinutes(5);
        /// <summary>
        /// Overwritten by each `StartHeartbeat` call; nothing in this class joins or aborts the
        /// earlier thread.
        /// </summary>
        private Thread _heartbeatThread = null;

        /// <summary>
        /// Clears `_running` first so the heartbeat loop exits within about a second. It then stops
        /// the hub with a 10-second timeout, disposes it and sets it to null, and stops the data
        /// client, which is left assigned. Every exception is swallowed, so a failure during the
        /// hub shutdown also skips stopping the data client.
        /// </summary>
        public void Stop()
        {
            try
            {
                log.Info($"Stopping server connection ({_connectionName})...");
                _running = false;

                if (_hubConnection != null)
                {
                    _hubConnection.Stop(new TimeSpan(0, 0, 10));
                    _hubConnection.Dispose();
                    _hubConnection = null;
                }
                if (_odataClient != null)
                {
                    _odataClient.Stop();
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Runs a polling loop on a dedicated thread. Each second it checks whether a heartbeat is
        /// due, invokes the hub's "Heartbeat" method, and on success schedules the next one 30
        /// minutes later. If the invoke fails, it rebuilds the hub and returns. That return is the
        /// only way this loop ends while `_running` is true.
        /// </summary>
        private void StartHeartbeat()
        {
            _heartbeatThread = new Thread(a =>
            {
                while (_running)
                {
                    try
                    {
                        Thread.Sleep(1000);
                        // Checked again after the sleep so a `Stop` during that second takes
                        // effect before any hub call.
                        if (!_running) { return; };
                        // For example, a successful heartbeat at 12:00 sets the next one for
                        // 12:30, and the loop then polls once a second until that time.
                        if (_nextHeartBeat < DateTime.UtcNow)
                        {
                            try
                            {
                                var msg = "bipbop";
                                // `Wait` blocks until the server answers; a failed invoke surfaces
                                // here as an AggregateException and leads to the rebuild below.
                                _eventHubProxy.Invoke("Heartbeat", msg).Wait();

                                log.Debug($"Server connection heartbeat success ({_connectionName})");
                                _nextHeartBeat = DateTime.UtcNow.AddMinutes(30);
                            }
                            catch (Exception)
                            {
                                log.Debug($"Heartbeat failed, will reset connection ({_connectionName})");
                                // Pushed 45 minutes ahead before the rebuild so that other
                                // heartbeat threads sharing this field do not also probe at once.
                                _nextHeartBeat = DateTime.UtcNow.AddMinutes(45);
                                if (_hubConnection != null)
                                {
                                    // The old connection gets up to one minute to stop cleanly
                                    // before it is disposed.
                                    _hubConnection.Stop(new TimeSpan(0, 1, 0));
                                    _hubConnection.Dispose();
                                    _hubConnection = null;
                                }

                                // Rebuild order matters: a new hub and proxy, then the cached
                                // token copied into the new hub's headers, then a start that
                                // replays handlers and subscriptions and starts a new heartbeat
                                // thread in its finally block.
                                SetupHubConnection();
                                SetBearerToken(_accessTokenModel, false);
                                StartSignalRConnection();
                                // Ends this thread; the replacement started by
                                // `StartSignalRConnection` carries on the heartbeat.
                                return;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Errors outside the invoke, such as a null proxy, are logged and delay
                        // the next attempt by 45 minutes; the loop keeps running.
                        log.Debug($"Failed to send heartbeat for connection ({_connectionName}) with error: {e}");
                        _nextHeartBeat = DateTime.UtcNow.AddMinutes(45);
                        // Ignore all errors and continue to send heartbeats
                    }
                }
            });
            _heartbeatThread.Start();
        }
        #endregion

        public virtual List<string> GetServicePlayerIdentifiers()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Same identifier lookup with id 0 as `GetServiceDataSources`, with each player carrying
        /// the full Player expand.
        /// </summary>
        public virtual List<Player> GetServicePlayers(string identifier)
        {
            return _odataClient.GetRelatedResources<Service, Player>(0, $"?identifier={identifier}&{_fullExpands[typeof(Player)]}");
        }

        public virtual void FailServerTask(string taskIdentifier, string serviceIdentifier)
        {
            _odataClient.FailServerTask(taskIdentifier, serviceIdentifier);
        }

        /// <summary>
        /// Authorizes first, which refreshes the token only if the cached one has expired. Any
        /// exception is logged at debug level and returns null, so callers get null both on failure
        /// and whenever the data client itself returns null.
        /// </summary>
        public virtual ServerTask RequestWork(string identifier, ServerTaskTypes serverTaskTypes, string filter, int maxWeight)
        {
            try
            {
                Authorize();
                return _odataClient.RequestWork(identifier, serverTaskTypes, filter, maxWeight);
            }
            catch (Exception e)
            {
                log.Debug($"Failed to request work:{e}");
                return null;
            }
        }

        public bool IsAdmin()
        {
            return _odataClient.IsAdmin();
        }

        public virtual void FinishServerTask(string serviceIdentifier, string taskId)
        {
            _odataClient.FinishServerTask(serviceIdentifier, taskId);
        }

        public virtual void KeepAliveServerTask(string identifier)
        {
            _odataClient.KeepAliveServerTask(identifier);
        }

        public PlayerVersion GetLatestPlayerVersion(string identifier)
        {
            return _odataClient.GetLatestPlayerVersion(identifier);
        }

        public ServiceVersion GetLatestServiceVersion(string type)
        {
            return _odataClient.GetLatestServiceVersion(type);
        }

        public string GetDatabaseVersion()
        {
            return _odataClient.GetDatabaseVersion();
        }

        public virtual void ChangePlayerIdentifier(string oldPlayerIdentifier, string newPlayerIdentifier)
        {
            throw new NotImplementedException();
        }

        public virtual void ClearChildMedia(int id)
        {
            _odataClient.ClearChildMedia(id);
        }

        public virtual Booking ResolveVideoBooking(string playerIdentifier, string mediaIdentifier)
        {
            throw new NotImplementedException();
        }

        public virtual void StoreStatisticReport(List<StatisticReport> report)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the data client's stream as-is; the caller owns it and must dispose it.
        /// </summary>
        public Stream GetMediaFile(Media mediaItem)
        {
            return _odataClient.GetMediaFile(mediaItem);
        }
        public virtual void FinishMediaConversion(string identifier, Media mediaItem, bool isPrimaryConversion, string serverTaskId)
        {
            _odataClient.FinishMediaConversion(identifier, mediaItem, isPrimaryConversion, serverTaskId);
        }

        public virtual void FinishBookingConversion(string identifier, Media videoMediaItem, int bookingId, string serverTaskId)
        {
            _odataClient.FinishBookingConversion(identifier, videoMediaItem, bookingId, serverTaskId);
        }

        public virtual void SetMediaStatus(int mediaId, int mediaStatus)
        {
            _odataClient.SetMediaStatus(mediaId, mediaStatus);
        }

        /// <summary>
        /// Binds the handler to the server's "AddPlayerEvent" call on the current proxy only; the
        /// public `OnPlayerEvent` also stores it for replay.
        /// </summary>
        private void InternalOnPlayerEvent(Action<PlayerEvent> action)
        {
            _eventHubProxy.On("AddPlayerEvent", action);
        }

        /// <summary>
        /// Handlers are stored so StartSignalRConnection can register them again on a rebuilt hub
        /// connection; while connected they are also attached to the current proxy right away.
        /// Adding the same handler twice registers it twice.
        /// </summary>
        public void OnPlayerEvent(Action<PlayerEvent> action)
        {
            _onPlayerEvents.Add(action);
            if (IsRealtimeConnectionReady) InternalOnPlayerEvent(action);
        }

        private void InternalOnDataSourceEvent(Action<DataSourceEvent> action)
        {
            _eventHubProxy.On("AddDataSourceEvent", action);
        }

        /// <summary>
        /// Same store-then-bind pattern as `OnPlayerEvent`. If the hub is not connected, binding
        /// waits for the next successful `StartSignalRConnection`.
        /// </summary>
        public void OnDataSourceEvent(Action<DataSourceEvent> action)
        {
            _onDataSourceEvents.Add(action);
            if (IsRealtimeConnectionReady) InternalOnDataSourceEvent(action);
        }

        private void InternalOnResourceChanged(Action<string, string, string> action)
        {
            // The three type arguments mean the server's "ResourceChanged" call is delivered as
            // three string arguments.
            _eventHubProxy.On<string, string, string>("ResourceChanged", action);
        }

        public void OnResourceChanged(Action<string, string, string> action)
        {
            _onResourceChanged.Add(action);
            if (IsRealtimeConnectionReady) InternalOnResourceChanged(action);
        }

        private void InternalOnServiceEvent(Action<ServiceEvent> action)
        {
            _eventHubProxy.On("AddServiceEvent", action);
        }

        public void OnServiceEvent(Action<ServiceEvent> action)
        {
            _onServiceEvents.Add(action);
            if (IsRealtimeConnectionReady) InternalOnServiceEvent(action);
        }

        /// <summary>
        /// These lists back the handler replay in `StartSignalRConnection`. No member of this class
        /// removes entries from them, and they are not synchronized.
        /// </summary>
        private List<Action<PlayerEvent>> _onPlayerEvents = new List<Action<PlayerEvent>>();
        private List<Action<DataSourceEvent>> _onDataSourceEvents = new List<Action<DataSourceEvent>>();
        private List<Action<ServiceEvent>> _onServiceEvents = new List<Action<ServiceEvent>>();
        private List<Action<string, string, string>> _onResourceChanged = new List<Action<string, string, string>>();

        /// <summary>
        /// Identifiers replayed as listener subscriptions after a reconnect. Duplicates are allowed
        /// and `List.Remove` deletes only the first match: connecting "p1" twice and disconnecting
        /// it once leaves one "p1", which is still replayed.
        /// </summary>
        List<string> _connectedPlayers = new List<string>();
        List<string> _connectedDataSources = new List<string>();
        /// <summary>
        /// Removes the identifier from the replay list, then sends the unsubscribe call without
        /// waiting for the returned task.
        /// </summary>
        public void DisconnectPlayer(string playerIdentifier)
        {
            _connectedPlayers.Remove(playerIdentifier);
            _eventHubProxy.Invoke("DisconnectPlayerEventListener", playerIdentifier);
        }

        /// <summary>
        /// The Smil connect and disconnect calls are not recorded in any list, so they are not
        /// replayed after a hub rebuild.
        /// </summary>
        public virtual void DisconnectSmilPlayer(string playerIdentifier)
        {
            _eventHubProxy.Invoke("Disconnect", playerIdentifier);
        }

        private void InternalConnectPlayer(string playerIdentifier)
        {
            _eventHubProxy.Invoke("ConnectPlayerEventListener", playerIdentifier);
        }

        /// <summary>
        /// Recorded before the invoke so that, even if the hub is down, the subscription is sent on
        /// the next successful start. The invoke is not awaited.
        /// </summary>
        public void ConnectPlayer(string playerIdentifier)
        {
            _connectedPlayers.Add(playerIdentifier);
            InternalConnectPlayer(playerIdentifier);
        }

        public virtual void ConnectSmilPlayer(string playerIdentifier)
        {
            _eventHubProxy.Invoke("Connect", playerIdentifier);
        }

        public virtual void DisconnectDataSource(string identifier)
        {
            _connectedDataSources.Remove(identifier);
            _eventHubProxy.Invoke("DisconnectDataSource", identifier);
        }

        /// <summary>
        /// Sends the subscribe call only, without recording it for replay; `ConnectDataSource` is
        /// the recording variant.
        /// </summary>
        public void InternalConnectDataSource(string identifier)
        {
            _eventHubProxy.Invoke("ConnectDataSource", identifier);
        }

        public void ConnectDataSource(string identifier)
        {
            _connectedDataSources.Add(identifier);

            InternalConnectDataSource(identifier);
        }

        public void SetActiveSite(int siteId)
        {
            _odataClient.SetActiveSite(siteId);
        }

        public Media UploadMedia(Stream stream, Media uploadMedia, bool synced = false, int replaceMediaId = 0, string communicationKey = null, int? mediaTypeId = null)
        {
            return _odataClient.UploadMedia(stream, uploadMedia, synced, replaceMediaId, communicationKey, mediaTypeId);
        }

        public Site GetActiveSite()
        {
            return _odataClient.GetActiveSite();
        }

        /// <summary>
        /// With fullExpand the mapped Site expand is used and `query` is ignored; otherwise `query`
        /// is passed as given, including null.
        /// </summary>
        public Site GetRootSite(bool fullExpand = true, string query = null)
        {
            var expand = fullExpand ? $"?{_fullExpands[typeof(Site)]}" : query;
            return _odataClient.GetResourceOrDefault<Site>("GetRootSite", expand);
        }

        public TemplateTheme GetDefaultTemplateTheme(bool fullExpand = true, string query = null)
        {
            var expand = fullExpand ? $"?{_fullExpands[typeof(TemplateTheme)]}" : query;
            return _odataClient.GetResourceOrDefault<TemplateTheme>("GetDefaultTemplateTheme", expand);
        }

        public int GetSiteTempFolderId()
        {
            return _odataClient.GetSiteTempFolderId();
        }

        public virtual string ValidateMediaName(string name, int folderId)
        {
            return _odataClient.ValidateMediaName(name, folderId);
        }
        public Media AddChildMedia(Stream stream, Media childMedia, int parentMediaId, bool replaceOriginal)
        {
            return _odataClient.AddChildMedia(stream, childMedia, parentMediaId, replaceOriginal);
        }

        /// <summary>
        /// Identifies the resource by numeric id and passes a null identifier; the overload below
        /// passes -1 as the id together with an identifier.
        /// </summary>
        public virtual void UploadThumbnail<T>(Stream stream, int resourceId, bool simulatedScreenshot)
        {
            _odataClient.UploadThumbnail<T>(stream, resourceId, null, simulatedScreenshot);
        }

        public virtual void UploadThumbnail<T>(Stream stream, string resourceIdentifier, bool simulatedScreenshot)
        {
            _odataClient.UploadThumbnail<T>(stream, -1, resourceIdentifier, simulatedScreenshot);
        }

        /// <summary>
        /// Builds a separate connection named after this one plus "-assumeidentity", with SignalR
        /// start delayed. It is started on the client-credentials path with this connection's
        /// identifier and URL, and null client id, secret, scope and identity URL. The caller owns
        /// the returned instance and must call `Stop` on it.
        /// </summary>
        [Obsolete("It's going to be deleted in the next releases, do not use it!")]
        public Contracts.Server.IServerConnection AssumeIdentity(int userId, bool delaySignalRStart = false)
        {
            var serverConnection = new ServerConnection(_connectionName + "-assumeidentity", true);
            serverConnection.Start(_identifier, null, null, null, null, _url);
            return serverConnection;
        }

        public void SetTriggerStatus(int triggerId, bool status)
        {
            _odataClient.SetTriggerStatus(triggerId, status);
        }

        /// <summary>
        /// Returns the Media related to the folder with the given id, with no expand.
        /// </summary>
        public List<Media> GetFolderMedia(int folderId)
        {
            return _odataClient.GetRelatedResources<MediaFolder, Media>(folderId, "");
        }

        public void ReplaceMedia(int orgMediaId, int newMediaId)
        {
            _odataClient.ReplaceMedia(orgMediaId, newMediaId);
        }

        public Media UpgradeToSmartResource(int mediaId, string smartData, int mediaTypeId, int? templateCategoryId = null)
        {
            return _odataClient.UpgradeToSmartResource(mediaId, smartData, mediaTypeId, templateCategoryId);
        }

        public void SetupFirstSite(SiteSetup siteSetup)
        {
            _odataClient.SetupFirstSite(siteSetup);
        }

        public void ImportBasicContent(int siteId)
        {
            _odataClient.ImportBasicContent(siteId, null);
        }

        public void ImportDefaultContent(int siteId)
        {
            _odataClient.ImportDefaultContent(siteId, null); 
        }

        public UserEnvironment GetUserEnvironment()
        {
            return _odataClient.GetUserEnvironment();
        }

        public virtual void TriggerPlayerEvent(int id, PlayerEventTypes playerEventTypes, string message = "")
        {
            _odataClient.TriggerPlayerEvent(id, playerEventTypes, message);
        }

        public virtual void TriggerPlayerEvent(PlayerEvent playerEvent)
        {
            _odataClient.TriggerPlayerEvent(playerEvent);
        }

        public void TriggerDataSourceEvent(int id, DataSourceEventTypes dataSourceEventTypes)
        {
            _odataClient.TriggerDataSourceEvent(id, dataSourceEventTypes);
        }

        public bool CheckShareLicenseForSite(string siteIdentifier)
        {
            return _odataClient.CheckShareLicenseForSite(siteIdentifier);
        }

        /// <summary>
        /// Sends the subscription once on the current proxy; it is not recorded, so a heartbeat
        /// rebuild does not send it again.
        /// </summary>
        public void ConnectResourceListener(string siteIdentifier)
        {
            _eventHubProxy.Invoke("ConnectResourceListener", siteIdentifier);
        }

        public Media GetMediaItemByUpgradeIdentifer(string upgradeIdentifier)
        {
            throw new NotImplementedException("GetMediaItemByUpgradeIdentifer Not yet implemented in Valvavel 10.");
        }

        public string AccessToken
        {
            get { return _odataClient.AccessToken; }
        }

        public void WriteWidgetFile(Media media, string fileName, string fileContent)
        {
            _odataClient.WriteWidgetFile(media, fileName, fileContent);
        }

        public void DeleteWidgetFile(Media media, string fileName)
        {
            _odataClient.DeleteWidgetFile(media, fileName);
        }

        public Stream Export<T>(T resource, bool sync = false) where T : Resource
        {
            return _odataClient.Export<T>(resource, sync);
        }

        public void TriggerResourceSync<T>(T resource) where T : Resource
        {
            _odataClient.TriggerResourceSync(resource);
        }

        /// <summary>
        /// The one cached token shared by both authorization paths, `SetBearerToken` and the
        /// heartbeat rebuild.
        /// </summary>
        private TokenResponse _accessTokenModel = null;
        /// <summary>
        /// Serializes token requests; the unexpired-token check above each lock runs without it.
        /// </summary>
        private object _authorizeLock = new object();
        /// <summary>
        /// Picks the token flow from the grant type stored by `Start` ("client_credentials") or
        /// `StartOld` ("password"). Before either has run `_grantType` is null, which selects the
        /// old flow.
        /// </summary>
        public bool Authorize()
        {
            if (UseNewAuthorization())
            {
                return AuthorizeInternal();
            }
            else
            {
                return AuthorizeInternalOld();
            }
        }

        private bool AuthorizeInternalOld()
        {
            try
            {
                // An unexpired cached token returns true with no request, which is why callers can
                // call `Authorize` before each operation.
                if (_accessTokenModel != null && !_accessTokenModel.IsExpired(DateTime.UtcNow))
                {
                    return true;
                }
                lock (_authorizeLock)
                {
                    // A null token response returns false and leaves the previous
                    // `_accessTokenModel` in place; exceptions are logged and also return false.
                    var tokenResponse = AuthenticateForAccessTokenOld(IdentityUrl, UserName, Password, ClientId, ClientSecret, GrantType, Scope, _cookies);
                    if (tokenResponse == null)
                    {
                        return false;
                    }
                    _accessTokenModel = tokenResponse;
                    SetBearerToken(tokenResponse);
                    log.Info("Server connection is logged in");
                }
                return true;
            }
            catch (Exception e)
            {
                log.Warn($"Failed to authenticate with error: {e}");
                return false;
            }
        }

        /// <summary>
        /// Same steps as `AuthorizeInternalOld`, but the token request carries only client
        /// credentials, without a username or password.
        /// </summary>
        private bool AuthorizeInternal()
        {
            try
            {
                if (_accessTokenModel != null && !_accessTokenModel.IsExpired(DateTime.UtcNow))
                {
                    return true;
                }
                lock (_authorizeLock)
                {
                    var tokenResponse = AuthenticateForAccessToken(IdentityUrl, ClientId, ClientSecret, GrantType, Scope, _cookies);
                    if (tokenResponse == null)
                    {
                        return false;
                    }
                    _accessTokenModel = tokenResponse;
                    SetBearerToken(tokenResponse);
                    log.Info("Server connection is logged in");
                }
                return true;
            }
            catch (Exception e)
            {
                log.Warn($"Failed to authenticate with error: {e}");
                return false;
            }
        }

        /// <summary>
        /// Posts a form-urlencoded password-grant request to identityUrl + "/connect/token", asks
        /// for JSON, and blocks on the response. A non-success status, or a body without an access
        /// token, returns null; otherwise the Json.NET-deserialized `TokenResponse` is returned.
        /// </summary>
        private TokenResponse AuthenticateForAccessTokenOld(string identityUrl, string username, string password, string clientId, string clientSecret, string grantType, string scope, CookieContainer cookies)
        {
            log.Info($"Sending request to server to authorize server connection using {grantType} grant type with clientId {clientId} and scopes: {scope}");
            var formDataContent = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("username", username),
                new KeyValuePair<string, string>("password", password),
                new KeyValuePair<string, string>("client_id", clientId),
                new KeyValuePair<string, string>("client_secret", clientSecret),
                new KeyValuePair<string, string>("grant_type", grantType),
                new KeyValuePair<string, string>("scope", scope)
            });

            var httpRequestMessage = new HttpRequestMessage()
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(identityUrl + "/connect/token"),
                Content = formDataContent
            };

            httpRequestMessage.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            var response = _httpClient.SendAsync(httpRequestMessage).Result;
            // The body is read before the status check, but it is used only on success.
            var tokenResult = response.Content.ReadAsStringAsync().Result;

            if (!response.IsSuccessStatusCode)
            {
                log.Warn($"Failed to authorize valvavel client {username}. Got http error: {response.StatusCode.ToString()}");
                return null;
            }
            else
            {
                var tokenModel = JsonConvert.DeserializeObject<TokenResponse>(tokenResult);
                if (tokenModel == null || string.IsNullOrEmpty(tokenModel.AccessToken))
                {
                    log.Warn($"Failed to authorize valvavel client {username}. Got authentication error: {response.StatusCode.ToString()}");
                    log.Warn($"Stack trace before the call: {Environment.StackTrace}");
                    return null;
                }
                return tokenModel;
            }
        }

        /// <summary>
        /// Client-credentials version of the token request: the form holds only client_id,
        /// client_secret, grant_type and scope. Failures return null the same way.
        /// </summary>
        private TokenResponse AuthenticateForAccessToken(string identityUrl, string clientId, string clientSecret, string grantType, string scope, CookieContainer cookies)
        {
            log.Info($"Sending request to server to authorize server connection using {grantType} grant type with clientId {clientId} and scopes: {scope}");
            var formDataContent = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("client_id", clientId),
                new KeyValuePair<string, string>("client_secret", clientSecret),
                new KeyValuePair<string, string>("grant_type", grantType),
                new KeyValuePair<string, string>("scope", scope)
            });

            var httpRequestMessage = new HttpRequestMessage()
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(identityUrl + "/connect/token"),
                Content = formDataContent
            };

            httpRequestMessage.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            var response = _httpClient.SendAsync(httpRequestMessage).Result;
            var tokenResult = response.Content.ReadAsStringAsync().Result;

            if (!response.IsSuccessStatusCode)
            {
                log.Warn($"Failed to authorize valvavel client with id {clientId}. Got http error: {response.StatusCode.ToString()}");
                log.Warn($"Stack trace before the call: {Environment.StackTrace}");
                return null;
            }
            else
            {
                var tokenModel = JsonConvert.DeserializeObject<TokenResponse>(tokenResult);
                if (tokenModel == null || string.IsNullOrEmpty(tokenModel.AccessToken))
                {
                    log.Warn($"Failed to authorize valvavel client Id{clientId}. Got authentication error: {response.StatusCode.ToString()}");
                    return null;
                }
                return tokenModel;
            }
        }

        public void UpdateLicenses()
        {
            _odataClient.UpdateLicenses();
        }

        public void UpdateLicensesForSite(int siteId)
        {
            _odataClient.UpdateLicencesForSite(siteId);
        }

        public void UpdateLicensesForSite(string siteIdentifier)
        {
            _odataClient.UpdateLicencesForSite(siteIdentifier);
        }

        public bool AuthorizeSharedScreenUsage(string playerIdentifier, string hashedPassword)
        {
            return _odataClient.AuthorizeSharedScreenUsage(playerIdentifier, hashedPassword);
        }

        public void SetFavorite<T>(int resourceId, bool isFavorite, int? userId = null)
        {
            _odataClient.SetFavorite<T>(resourceId, isFavorite, userId);
        }

        /// <summary>
        /// Subscribes on the server and then binds the handler to "PlayerConsoleMessage" on the
        /// current proxy only. Neither is stored, so both are lost when the heartbeat rebuilds the
        /// hub. Each call adds another binding.
        /// </summary>
        public void ConnectMessageListener(string subscriptionKey, Action<string> action)
        {
            _eventHubProxy.Invoke("ConnectMessageListener", subscriptionKey);
            _eventHubProxy.On("PlayerConsoleMessage", action);
        }

        /// <summary>
        /// Passes the subscription key as both the identifier and the subscription key.
        /// </summary>
        public void SendMessageToListeners(string subscriptionKey, string message)
        {
            SendPlayerConsoleMessage(subscriptionKey, subscriptionKey, message);
        }

        /// <summary>
        /// Does nothing while SignalR start is delayed. `Invoke` is not awaited, so the catch sees
        /// only exceptions thrown synchronously, such as a null proxy, not a failed server call.
        /// </summary>
        public virtual void AddLogEvent(string resourceIdentifier, string message)
        {
            try
            {
                if (!_delaySignalRStart)
                {
                    _eventHubProxy.Invoke("AddLogEvent", resourceIdentifier, message);
                }
            }
            catch (Exception e)
            {
                log.Warn($"Failed to add log event with error: {e}");
            }
        }

        public List<License> GetLicenseStatus()
        {
            return _odataClient.GetLicenseStatus();
        }

        public ScreenStatus GetScreenStatus()
        {
            return _odataClient.GetScreenStatus();
        }

        public virtual void SaveMetaData(string identifier, List<MetaDataEntry> metaData)
        {
            _odataClient.SaveMetaData(identifier, metaData);
        }
        public virtual void SaveSettings(string identifier, SettingsDTO settings)
        {
            _odataClient.SaveSettings(identifier, settings);
        }

        public Stream ActivateTriggerWithKey(string triggerName, string key, bool state)
        {
            return _odataClient.ActivateTriggerWithKey(triggerName, key, state);
        }

        public virtual void SendPlayerConsoleMessage(string identifier, string subscriptionKey, string message)
        {
            throw new NotImplementedException();
        }

        public void SubscribeForConversion()
        {
            _eventHubProxy.Invoke("SubscribeForConversion");
        }

        public string GetMediaUrlByUpgradeIdentifier(Guid upgradeIdentifier)
        {
            return _odataClient.GetMediaUrlByUpgradeIdentifier(upgradeIdentifier);
        }

        /// <summary>
        /// True only after `Start`; `StartOld` sets "password" and an unstarted connection has
        /// null.
        /// </summary>
        private bool UseNewAuthorization()
        {
            return _grantType == "client_credentials";
        }

        public void SetMediaSyncInfo(string identifier, string originalMd5Checksum)
        {
            _odataClient.SetMediaSyncInfo(identifier, originalMd5Checksum);
        }

        /// <summary>
        /// These getters are read by `AuthorizeInternal` and `AuthorizeInternalOld` when building
        /// token requests, so they return whatever the last `Start` or `StartOld` stored.
        /// </summary>
        public string Identifier
        {
            get { return _identifier; }
        }

        public string UserName
        {
            get { return _username; }
        }

        public string Password
        {
            get { return _password; }
        }

        public string ClientId
        {
            get { return _clientId; }
        }

        public string ClientSecret
        {
            get { return _clientSecret; }
        }

        public string GrantType
        {
            get { return _grantType; }
        }

        public string Scope
        {
            get { return _scope; }
        }

        public string RootUrl
        {
            get { return _url; }
        }
    }
}
