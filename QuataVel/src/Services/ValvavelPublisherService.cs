/*
 * Gives typed access to a server's REST API and realtime hub, turning entity types into
 * OData-style URLs such as "/api/players(5)?$expand=...". The entity's type name is pluralized,
 * and a per-type expand clause taken from a table is appended. Generic get, create, update and
 * delete calls sit under device registration, booking, data-source and media helpers, and all of
 * them share one ValvavelHttpClient and one response parser. The constructor fills the expand
 * table, so every fullExpand call can find its type. StartSignalRConnection wires the hub to a
 * token callback that renews authorization through the same HTTP client, and Stop shuts down the
 * hub before disposing that client.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Design.PluralizationServices;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;
using Valvavel.Shared.Enums;
using MediaStatuses = Valvavel.Shared.Enums.MediaStatuses;
using Valvavel.Shared.Expansions;
using Valvavel.Shared.Models.Server.Media.In;
using Valvavel.Shared.Models.Server.Media.Out;
using QuataVel.Communication;
using QuataVel.Helpers.Parsers;
using QuataVel.Http;
using QuataVel.Http.Interface;
using QuataVel.Services.Interfaces;
using AldeVel.Models;
using AldeVel.Models.Base;
using AldeVel.Models.Events;
using AldeVel.Models.Feeds;
using AldeVel.Models.Playlist;
using AldeVel.Models.Profiles;

namespace QuataVel.Services
{
    public class ValvavelPublisherService : IValvavelPublisherService
    {
        /// <summary>
        /// A single static logger is shared by every instance. The debug level decides whether
        /// error response bodies are also logged.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(ValvavelPublisherService));
        /// <summary>
        /// This client carries every HTTP call and also supplies the access token to the SignalR
        /// hub through GetCurrentAccessToken.
        /// </summary>
        private readonly ValvavelHttpClient _httpClient;
        private readonly SignalRManager _signalRManager;
        private readonly IHttpResponseParser _httpResponseParser;
        /// <summary>
        /// Turns lowercased or case-preserved type names into the plural path segments used in
        /// every generic URL.
        /// </summary>
        private readonly PluralizationService _pluralizationService;

        public string Identifier { get; set; }
        /// <summary>
        /// Reports the hub's own state. IsConnectionReady only records that StartSignalRConnection
        /// finished its setup calls.
        /// </summary>
        public bool IsRealtimeConnectionReady => _signalRManager.IsRealtimeConnectionReady;
        public bool IsConnectionReady { get; private set; }

        /// <summary>
        /// Maps an entity type to the OData $expand clause that GetQuery and the identifier lookup
        /// append. Requesting a full expand for a type not listed here throws KeyNotFoundException
        /// from the indexer.
        /// </summary>
        private readonly Dictionary<Type, string> _fullExpands = new Dictionary<Type, string>();
        
        public ValvavelPublisherService(string identifier, IAuthorizationService authorizationService, string serviceRootUrl)
        {
            Identifier = identifier;
            _httpClient = new ValvavelHttpClient(identifier, authorizationService, new Uri(serviceRootUrl));
            _signalRManager = new SignalRManager();
            _httpResponseParser = new StringContentParser();
            _pluralizationService = PluralizationService.CreateService(new CultureInfo("en-US"));
            // The expand table must be filled here, before any fullExpand request. Dictionary.Add
            // throws on a duplicate key, so each type may appear only once.
            SetFullExpands();
        }
        
        public async Task CheckAuthorization(CancellationToken cancellationToken = default)
        {
            await _httpClient.CheckAuthorization(cancellationToken);
        }

        public void StartSignalRConnection(string serviceRootUrl)
        {
            // The hub receives a token provider rather than a fixed token. Each time the hub calls
            // it, GetCurrentAccessToken can renew authorization first.
            _signalRManager.SetupHubConnection(Identifier, serviceRootUrl, GetCurrentAccessToken);
            _signalRManager.StartSignalRConnection();
            // Set after both setup calls return without throwing; an exception from either leaves
            // the flag false.
            IsConnectionReady = true;
        }

        /// <summary>
        /// Blocks synchronously on the async authorization check, because the hub's token provider
        /// is a plain string-returning delegate. Running the check on the thread pool with Task.Run
        /// keeps it from resuming on the caller's context.
        /// </summary>
        private string GetCurrentAccessToken()
        {
            try
            {
                Task.Run(() => _httpClient.CheckAuthorization()).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                // A failed renewal is only logged. The method still returns whatever token the
                // client currently holds, so the hub tries to connect with it.
                Log.Warn($"Could not renew the access token before connecting SignalR: {e.Message}");
            }

            // Returns whatever token the client holds after the renewal attempt.
            return _httpClient.AccessToken;
        }
        
        /// <summary>
        /// Stops the hub first, since its token callback reads _httpClient, then disposes the
        /// client. Any exception from either step is logged and not rethrown.
        /// </summary>
        public void Stop()
        {
            try
            {
                _signalRManager?.Stop();
                _httpClient?.Dispose();
            }
            catch (Exception e)
            {
                Log.Error($"Failed to stop the publisher service: {e}");
            }
        }

        #region Generic Http Functions

        /// <summary>
        /// Reads one entity by numeric key, for example GetResource&lt;Layer&gt;(7) with no query
        /// requests "/api/layers(7)?$expand=Media,...". A 404 yields default, which is null for
        /// reference types. Any other failure logs a warning and throws.
        /// </summary>
        public async Task<T> GetResource<T>(int id, bool fullExpand = true, string query = "", CancellationToken cancellationToken = default)
        {
            var httpResponseMessage = await _httpClient.GetAsync($"/api/{PluralizeName<T>()}({id}){GetQuery<T>(query, fullExpand)}", cancellationToken);
            if (httpResponseMessage.IsSuccessStatusCode)
            {
                return await _httpResponseParser.ParseAsync<T>(httpResponseMessage);
            }

            if (httpResponseMessage.StatusCode == HttpStatusCode.NotFound)
            {
                return default;
            }
            
            Log.Warn($"Failed to get {typeof(T).Name} with error {httpResponseMessage.StatusCode}");
            if (Log.IsDebugEnabled)
            {
                // The error body is read synchronously and only when debug logging is on, so
                // normal runs skip the extra read.
                var resultString = httpResponseMessage.Content.ReadAsStringAsync().Result;
                Log.Warn("Error result: " + resultString);
            }

            throw new Exception($"Failed to get resource: {httpResponseMessage.StatusCode}");
        }

        /// <summary>
        /// Looks an entity up by its identifier string instead of its key. The path uses 0 as the
        /// key, and the identifier travels as a query parameter. With fullExpand the table's clause
        /// is appended after "&amp;", so T must be listed in SetFullExpands.
        /// </summary>
        public async Task<T> GetResource<T>(string identifier, bool fullExpand = true, CancellationToken cancellationToken = default)
        {
            var expand = fullExpand ? "?identifier=" + identifier + "&" + _fullExpands[typeof(T)] : "?identifier=" + identifier;
            var httpResponseMessage = await _httpClient.GetAsync($"/api/" + PluralizeName<T>() + "(0)" + expand, cancellationToken);
            if (httpResponseMessage.IsSuccessStatusCode)
            {
                return await _httpResponseParser.ParseAsync<T>(httpResponseMessage);
            }

            if (httpResponseMessage.StatusCode == HttpStatusCode.NotFound)
            {
                return default;
            }
            
            Log.Warn($"Failed to get {typeof(T).Name} with error {httpResponseMessage.StatusCode}");
            if (Log.IsDebugEnabled)
            {
                var resultString = httpResponseMessage.Content.ReadAsStringAsync().Result;
                Log.Warn("Error result: " + resultString);
            }

            throw new Exception($"Failed to get resource: {httpResponseMessage.StatusCode}");
        }

        /// <summary>
        /// Lists entities, with the caller's query appended as given, so it must start with "?" if
        /// present. A 404 returns null rather than an empty list, and other failures throw after
        /// logging. A successful response is parsed as a list result whose Value is returned.
        /// </summary>
        public async Task<List<T>> GetResources<T>(string query = "", CancellationToken cancellationToken = default)
        {
            var httpResponseMessage = await _httpClient.GetAsync($"/api/" + PluralizeName<T>() + query, cancellationToken);
            if (!httpResponseMessage.IsSuccessStatusCode)
            {
                if (httpResponseMessage.StatusCode == HttpStatusCode.NotFound)
                {
                    return null;
                }
                
                Log.Warn($"Failed to get {typeof(T).Name} with error {httpResponseMessage.StatusCode}");
                if (Log.IsDebugEnabled)
                {
                    var resultString = httpResponseMessage.Content.ReadAsStringAsync().Result;
                    Log.Warn("Error result: " + resultString);
                }

                throw new Exception($"Failed to get resources: {httpResponseMessage.StatusCode}");
            }
            
            return (await _httpResponseParser.ParseListResultAsync<T>(httpResponseMessage)).Value;
        }

        /// <summary>
        /// An Id of 0 marks an unsaved entity, which is created without full expand; any other Id
        /// is updated in place. Neither the created entity nor any server response is returned to
        /// the caller.
        /// </summary>
        public async Task SaveResource<T>(T resource, string query = "") where T : Entity
        {
            if (resource.Id == 0)
            {
                await CreateResource(resource, false, query);
            }
            else
            {
                await UpdateResource(resource, query);
            }
        }

        public async Task<T> CreateResource<T>(T newResource, bool fullExpand = true, string query = "", CancellationToken cancellationToken = default) where T : Entity
        {
            // Null properties are left out of the JSON, so only set fields are sent to the server.
            var stringContent = new StringContent(JsonConvert.SerializeObject(newResource, new JsonSerializerSettings{NullValueHandling = NullValueHandling.Ignore}), Encoding.UTF8, "application/json");
            // The response goes to the parser without a status check here, unlike GetResource.
            var httpResponseMessage = await _httpClient.PostAsync($"/api/" + PluralizeName<T>() + GetQuery<T>(query, fullExpand), stringContent, cancellationToken);
            return await _httpResponseParser.ParseAsync<T>(httpResponseMessage);
        }

        public async Task UpdateResource<T>(T newResource, string query = "", CancellationToken cancellationToken = default) where T : Entity
        {
            var stringContent = new StringContent(JsonConvert.SerializeObject(newResource, new JsonSerializerSettings{NullValueHandling = NullValueHandling.Ignore}), Encoding.UTF8, "application/json");
            // The entity's own Id forms the key in the path. The response is not inspected.
            await _httpClient.PutAsync($"/api/{PluralizeName<T>()}({newResource.Id}){query}", stringContent, cancellationToken);
        }

        public async Task<bool> DeleteResource<T>(int id, bool force = false, CancellationToken cancellationToken = default)
        {
            // The force flag travels as the request body, as the JSON literal true or false.
            var stringContent = new StringContent(force.ToString().ToLowerInvariant(), Encoding.UTF8, "application/json");
            // Returns only whether the status was a success; a failed delete does not throw here.
            var httpResponseMessage = await _httpClient.DeleteAsync($"/api/{PluralizeName<T>()}({id})", stringContent, cancellationToken);
            return httpResponseMessage.IsSuccessStatusCode;
        }
        #endregion
        
        /// <summary>
        /// Upserts a device by its Identifier. When none exists, it is created and then re-read by
        /// its new Id with full expand. When one exists, its server Id is copied onto the caller's
        /// object, which is therefore modified, before the update. Either re-read can still return
        /// null on a 404.
        /// </summary>
        public async Task<T> RegisterDevice<T>(T registerDevice, CancellationToken cancellationToken = default) where T : Device
        {
            var resource = await GetResource<T>(registerDevice.Identifier, true, cancellationToken);
            if (resource == null)
            {
                var created = await CreateResource(registerDevice, true, "", cancellationToken);
                resource = await GetResource<T>(created.Id, true, "", cancellationToken);
            }
            else
            {
                registerDevice.Id = resource.Id;
                await UpdateResource(registerDevice, "", cancellationToken);
                // Re-read after the update with the full expand, so the returned object reflects
                // what the server stored, in the same shape as the create path.
                resource = await GetResource<T>(registerDevice.Identifier, true, cancellationToken);
            }

            return resource;
        }
        
        public async Task<Service> RegisterService(Service regServer)
        {
            // Service satisfies the Device constraint, so registration reuses the same lookup,
            // create or update and re-read path.
            return await RegisterDevice(regServer);
        }
        
        public async Task<List<BookingOccurrence>> GetLayerBookingSegments(List<int> layerIds, DateTimeOffset start, DateTimeOffset end, CancellationToken cancellationToken = default)
        {
            // An empty list returns at once without a request.
            if (layerIds.Count == 0)
            {
                return new List<BookingOccurrence>();
            }
            
            // Only layerIds[0] is placed in the URL, so bookings for the other ids are not
            // requested.
            if (layerIds.Count > 1)
            {
                Log.Warn("GetLayerBookingSegments with more than one layer id is not yet supported");
            }

            // Both bounds are converted to UTC and formatted with a literal Z, so for example
            // 10:00 at +02:00 is sent as 08:00Z.
            var httpResponseMessage = await _httpClient.GetAsync($"/api/bookings/Service.GetLayerBookingSegments(layerIds='{layerIds[0]}',start='{start.UtcDateTime:yyyy-MM-ddTHH:mm:ssZ}',end='{end.UtcDateTime:yyyy-MM-ddTHH:mm:ssZ}')", cancellationToken);
            
            // The response is parsed as a list result without a status check.
            return (await _httpResponseParser.ParseListResultAsync<BookingOccurrence>(httpResponseMessage)).Value;
        }
        
        public async Task<List<DataSource>> GetServiceDataSources(string identifier, CancellationToken cancellationToken = default)
        {
            // Goes through GetRelatedResources with key 0 and the service identifier as a query
            // parameter. The request becomes
            // "/api/services(0)/DataSources?identifier=...&$expand=MediaLibraryFolder,User,Settings,Service".
            return await GetRelatedResources<Service, DataSource>(0, "?identifier=" + identifier + "&$expand=MediaLibraryFolder,User,Settings,Service", cancellationToken);
        }

        /// <summary>
        /// Sends the file as multipart form data to "/file/upload". Optional fields are added only
        /// when they carry information: a positive folder id, synced when true, a positive
        /// replaceMediaId and a non-null communicationKey.
        /// </summary>
        public async Task<Media> UploadMedia(Stream stream, Media uploadMedia, bool synced = false, int replaceMediaId = 0, string communicationKey = null, CancellationToken cancellationToken = default)
        {
            var content = new StreamContent(stream, Constants.StreamContentBufferSize);
            var requestContent = new MultipartFormDataContent();
            requestContent.Add(new StringContent("QuataVel"), "submitter");
            if (uploadMedia.Folder != null && uploadMedia.Folder.Id > 0)
            {
                requestContent.Add(new StringContent(uploadMedia.Folder.Id.ToString() ?? ""), "destinationFolderId");
            }
            if (synced)
            {
                // bool.ToString yields "True" here, since this branch only runs when synced is
                // true.
                requestContent.Add(new StringContent(synced.ToString()), "synced");
            }

            if (replaceMediaId > 0)
            {
                requestContent.Add(new StringContent(replaceMediaId.ToString()), "replaceMediaId");
            }

            if (communicationKey != null)
            {
                requestContent.Add(new StringContent(communicationKey.ToString()), "communicationKey");
            }
            
            // The file part is named "filename" and uses the media's Name as its file name.
            requestContent.Add(content, "filename", uploadMedia.Name);

            var httpResponseMessage = await _httpClient.PostAsync("/file/upload", requestContent, cancellationToken);
            // The server's reply is parsed as a list of Media, and the first entry is returned, or
            // null if the list is empty.
            return (await _httpResponseParser.ParseAsync<List<Media>>(httpResponseMessage)).FirstOrDefault();
        }

        public async Task<Site> GetActiveSite(CancellationToken cancellationToken = default)
        {
            var httpResponseMessage = await _httpClient.GetAsync($"/api/GetActiveSite", cancellationToken);
            return await _httpResponseParser.ParseAsync<Site>(httpResponseMessage);
        }
        
        public async Task<ServiceVersion> GetLatestServiceVersion(string type, CancellationToken cancellationToken = default)
        {
            var httpResponseMessage = await _httpClient.GetAsync($"/api/serviceversions/Service.GetLatestServiceVersion(type='{type}')?$expand=Media", cancellationToken);
            return await _httpResponseParser.ParseAsync<ServiceVersion>(httpResponseMessage);
        }
        
        /// <summary>
        /// Uses the v2 route keyed by the site and media GUIDs. With neither flag set, the URL
        /// still ends in "expand=" with an empty value.
        /// </summary>
        public async Task<MediaItemModel> GetMediaAsync(Guid mediaItemIdentifier, Guid ownerSiteIdentifier, bool includeMetaData = false, bool includeSettings = false, CancellationToken cancellationToken = default)
        {
            string expands = "";
            if (includeMetaData)
            {
                // ExpansionsComposer accumulates the names so both flags can combine into one
                // expand value.
                expands = ExpansionsComposer.AddExpansion(expands, "metadata");
            }
            if (includeSettings)
            {
                expands = ExpansionsComposer.AddExpansion(expands, "settings");
            }
            
            var httpResponseMessage = await _httpClient.GetAsync($"api/v2/sites/{ownerSiteIdentifier}/media/{mediaItemIdentifier}?expand={expands}", cancellationToken);
            return await _httpResponseParser.ParseAsync<MediaItemModel>(httpResponseMessage);
        }
        
        public async Task<MediaStatuses> GetMediaConversionStatusAsync(Guid mediaItemIdentifier, Guid ownerSiteIdentifier, CancellationToken cancellationToken = default)
        {
            var httpResponseMessage = await _httpClient.GetAsync($"api/v2/sites/{ownerSiteIdentifier}/media/{mediaItemIdentifier}/conversion-status", cancellationToken);
            // The response body is parsed straight into the MediaStatuses enum.
            return await _httpResponseParser.ParseAsync<MediaStatuses>(httpResponseMessage);
        }
        
        public async Task SetMediaDefaultDuration(Guid mediaItemIdentifier, Guid ownerSiteIdentifier, TimeSpan? duration, CancellationToken cancellationToken = default)
        {
            // The duration must have a value; calling Value on a null TimeSpan? throws
            // InvalidOperationException before any request is sent.
            var model = new SetDefaultDurationModel {Duration = duration.Value};
            var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
            await _httpClient.PutAsync($"api/v2/sites/{ownerSiteIdentifier}/media/{mediaItemIdentifier}/default-duration", content, cancellationToken);
        }

        public async Task MarkMediaAsSynchronized(Guid mediaItemIdentifier, Guid ownerSiteIdentifier, CancellationToken cancellationToken = default)
        {
            // the api currently does not support sending null, so don't send any string content
            var content = new StringContent("");
            await _httpClient.PutAsync($"api/v2/sites/{ownerSiteIdentifier}/media/{mediaItemIdentifier}/mark-synchronized", content, cancellationToken);
        }
    
        public async Task SetMediaMd5Checksum(Guid mediaItemIdentifier, Guid ownerSiteIdentifier, string md5Checksum, CancellationToken cancellationToken = default)
        {
            // The checksum string is sent unchanged inside the JSON model; no format is checked
            // here.
            var model = new SetMd5ChecksumModel{ Checksum = md5Checksum };
            var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
            await _httpClient.PutAsync($"api/v2/sites/{ownerSiteIdentifier}/media/{mediaItemIdentifier}/metadata/md5-checksum", content, cancellationToken);
        }

        #region SignalR
        /// <summary>
        /// These methods forward handler registration and data-source connect or disconnect calls
        /// unchanged to the SignalR manager.
        /// </summary>
        public void OnDataSourceEvent(Action<DataSourceEvent> action)
        {
            _signalRManager.OnDataSourceEvent(action);
        }

        public void OnServiceEvent(Action<ServiceEvent> action)
        {
            _signalRManager.OnServiceEvent(action);
        }

        public void ConnectDataSource(string identifier)
        {
            _signalRManager.ConnectDataSource(identifier);
        }

        public void DisconnectDataSource(string identifier)
        {
            _signalRManager.DisconnectDataSource(identifier);
        }
        
        /// <summary>
        /// Any exception from sending the log event is caught and logged as a warning, so callers
        /// never see a failure from this call.
        /// </summary>
        public void AddLogEvent(string resourceIdentifier, string message)
        {
            try
            {
                _signalRManager.AddLogEvent(resourceIdentifier, message);
            }
            catch (Exception e)
            {
                Log.Warn($"Failed to add log event with error: {e}");
            }
        }
        #endregion
        
        #region Private Functions

        /// <summary>
        /// Builds a navigation URL from a parent key to a related collection. The parent name is
        /// lowercased and the child keeps its casing, for example services(0)/DataSources. The
        /// response is parsed as a list result without a status check.
        /// </summary>
        private async Task<List<S>> GetRelatedResources<T, S>(int id, string query = "", CancellationToken cancellationToken = default)
        {
            var httpResponseMessage = await _httpClient.GetAsync($"/api/{PluralizeName<T>()}({id})/{PluralizeName<S>(false)}{query}", cancellationToken);
            return (await _httpResponseParser.ParseListResultAsync<S>(httpResponseMessage)).Value;
        }
        
        private string PluralizeName<T>(bool lowercase = true)
        {
            // For example, Player becomes "player" and then "players" when lowercased, while
            // DataSource stays "DataSources" when lowercase is false.
            var name = lowercase ? typeof(T).Name.ToLower() : typeof(T).Name;
            return _pluralizationService.Pluralize(name);
        }

        private string GetQuery<T>(string query, bool fullExpand)
        {
            // Without full expand the caller's query passes through untouched, including an empty
            // string.
            if (!fullExpand)
            {
                return query;
            }

            // When fullExpand is true, the expand from the table follows the caller's query, so
            // the type T must have been added in SetFullExpands. The Tag entry is empty and
            // yields a bare "?".
            return (String.IsNullOrEmpty(query) ? "?" : query + "&") + _fullExpands[typeof(T)]; 
        }

        /// <summary>
        /// Each value is an OData $expand clause, and nested $expand inside parentheses reaches
        /// related entities several levels deep. A type used with fullExpand must appear here.
        /// </summary>
        private void SetFullExpands()
        {
            _fullExpands.Add(typeof(Player), "$expand=PlayerProfile,MediaServer,RenderProperties,Settings,MetaData,Screens($expand=ScreenLayout($expand=RenderProperties,Theme($expand=Settings)),RenderProperties,FallbackImage,ScreenLayers($expand=Layer,LayerProfile,RenderProperties,Trigger($expand=Settings),TouchTrigger($expand=Settings)))");
            _fullExpands.Add(typeof(Layer), "$expand=Media,Groups,ScreenLayouts,LayerProfile,RenderProperties,Trigger");
            _fullExpands.Add(typeof(Group), "$expand=Users,Screens,Layers,MemberOf,Members,Triggers");
            _fullExpands.Add(typeof(Booking), "$expand=Revisions($expand=Booking),Settings,BookingEffectMedia,Layers,MediaBookings($expand=MediaBookingElements($expand=Media,Settings))");
            _fullExpands.Add(typeof(Screen), "$expand=Groups,ScreenLayers($expand=Layer),ScreenLayout,RenderProperties,Folder,Player");
            _fullExpands.Add(typeof(Service), "$expand=Plugins($expand=Settings),Roles($expand=Settings),Players,DataSources,Settings,MetaData");
            _fullExpands.Add(typeof(Media), "$expand=Folder,Children,DefaultSettings,MetaData,UsedMedia,MediaUsedBy");
            _fullExpands.Add(typeof(SiteTheme), "$expand=LogoImage,Settings");
            _fullExpands.Add(typeof(Site), "$expand=SiteProfile,Parent,Theme,Settings,SiteProfiles,SiteThemes,Licenses,Services,Triggers,PlayerProfiles,Users,Screens,Layers,Players,ScreenLayouts,UserProfiles,Folders");
            _fullExpands.Add(typeof(User), "$expand=UserProfile,PrivateGroup,PrivateFolder,Groups,Settings,ActiveSite");
            _fullExpands.Add(typeof(SiteProfile), "$expand=Sites,Settings");
            _fullExpands.Add(typeof(PlayerProfile), "$expand=Players,Settings");
            _fullExpands.Add(typeof(UserProfile), "$expand=Users,Settings,Permissions");
            _fullExpands.Add(typeof(Trigger), "$expand=Groups,ScreenTriggers,Screen");
            _fullExpands.Add(typeof(Feed), "$expand=Groups,Settings,Data($expand=Media),LogoImage");
            _fullExpands.Add(typeof(FeedEntry), "$expand=Feed,Media");
            _fullExpands.Add(typeof(DataSource), "$expand=MediaLibraryFolder,Service,Settings,User,Feed");
            _fullExpands.Add(typeof(MediaFolder), "$expand=Groups,FolderMediaItem,Parent,Folders,Media($expand=Children),FolderPermissions");
            _fullExpands.Add(typeof(Tag), "");
        }

        #endregion
    }
}
