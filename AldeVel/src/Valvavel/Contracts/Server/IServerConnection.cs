/*
 * Contract for a connection to a server. It exposes credential and URL properties with two
 * readiness flags, generic resource reads and writes keyed by int id or string identifier,
 * playlist and booking queries over a time range, service, player and server-task operations,
 * media upload and conversion calls, and callback registration for player, data source, resource
 * and service events. IRole.Start receives a list of these connections, and the update methods of
 * IOutputRole each take one as a parameter.
 */
namespace Valvavel.Contracts.Server
{
    using AldeVel.Entities;
    using AldeVel.Models;
    using AldeVel.Models.Base;
    using AldeVel.Models.Events;
    using AldeVel.Models.Playlist;
    using AldeVel.Models.Settings;
    using AldeVel.Models.Status;
    using System;
    using System.Collections.Generic;
    using System.IO;

    public interface IServerConnection
    {
        string Password { get; }

        string ClientId { get; }

        string IdentityUrl { get; }

        string ClientSecret { get; }

        string GrantType { get; }

        string Scope { get; }

        string RootUrl { get; }

        bool IsConnectionReady { get; }

        bool IsRealtimeConnectionReady { get; }

        string Url { get; }

        /// <summary>
        /// Optional arguments such as fullExpand = true and query = null are compiled into each
        /// call site, so a changed default only reaches callers after they are rebuilt.
        /// </summary>
        T GetResource<T>(int id, bool fullExpand = true, string query = null);

        /// <summary>
        /// Overload keyed by string identifier instead of int id, and unlike the int form it takes
        /// no query argument.
        /// </summary>
        T GetResource<T>(string identifier, bool fullExpand = true);

        List<T> GetResources<T>(string query = null);

        /// <summary>
        /// Returns a nullable long, so callers must handle null separately from a count of 0.
        /// </summary>
        long? GetResourcesCount<T>(string query = null);

        /// <summary>
        /// Create, update, save and move accept only Entity types, while the read methods above
        /// place no constraint on T.
        /// </summary>
        T CreateResource<T>(T resource, bool fullExpand = true, string queryString = "") where T : Entity;

        void UpdateResource<T>(T resource, string queryString = "") where T : Entity;

        void SaveResource<T>(T resource, string queryString = "") where T : Entity;

        void MoveResource<T>(int resourceId, int moveToId) where T : Entity;

        /// <summary>
        /// Reports its outcome as a bool and, unlike the write methods, puts no Entity constraint
        /// on T; force defaults to false.
        /// </summary>
        bool DeleteResource<T>(int id, bool force = false);

        string GetServerSettings(string playerUrl);

        void PromoteToPrimary(string identifier);

        /// <summary>
        /// Playlist and segment queries take DateTimeOffset bounds, whereas GetBookingOccurrences
        /// below takes DateTime values, which carry no UTC offset.
        /// </summary>
        List<PlaylistSegment> GetSegmentedPlaylist(string playerIdentifier, DateTimeOffset start, DateTimeOffset end, string extra = null);

        List<BookingOccurrence> GetLayerBookingSegments(List<int> layerIds, DateTimeOffset start, DateTimeOffset end);

        /// <summary>
        /// Only start, end and the layer ids are required; the screen, screen folder and tag folder
        /// id lists default to null and may be left out.
        /// </summary>
        List<BookingOccurrence> GetBookingOccurrences(
            DateTime start,
            DateTime end,
            List<int> layerIds,
            List<int> screenIds = null,
            List<int> screenFolderIds = null,
            List<int> tagFolderIds = null);

        List<BookingOccurrence> GetTagFilterBookingSegments(List<int> tagFilterIds, DateTimeOffset start, DateTimeOffset end);

        Service RegisterService(Service regServer);

        List<Trigger> GetPlayerTriggers(string playerIdentifier);

        List<GlobalState> GetPlayerGlobalStates(string playerIdentifier);

        void SetPlayerGlobalState(string playerIdentifier, string globalStateIdentifier, bool value);

        List<DataSource> GetServiceDataSources(string identifier);

        /// <summary>
        /// Marked Obsolete, so every call produces a compiler warning; unlike Start it takes a
        /// username and password, and it has no scope parameter.
        /// </summary>
        [Obsolete("Do not use this method, it will be deleted soon.")]
        void StartOld(string identifier, string url, string username, string password, string clientId, string clientSecret, string identityUrl);

        void Start(string identifier, string clientId, string clientSecret, string scope, string identityUrl, string url);

        void ImpersonateUser(int userId);

        void RemoveImpersonatedUser();

        void Stop();

        List<string> GetServicePlayerIdentifiers();

        List<Player> GetServicePlayers(string identifier);

        void FailServerTask(string taskIdentifier, string serviceIdentifier);

        /// <summary>
        /// RequestWork returns a ServerTask, and FailServerTask, FinishServerTask and
        /// KeepAliveServerTask each take string identifiers.
        /// </summary>
        ServerTask RequestWork(string identifier, ServerTaskTypes serverTaskTypes, string filter, int maxWeight);

        bool IsAdmin();

        void FinishServerTask(string identifier, string taskIdentifier);

        void SetMediaStatus(int mediaId, int mediaStatus);

        void KeepAliveServerTask(string identifier);

        PlayerVersion GetLatestPlayerVersion(string identifier);

        ServiceVersion GetLatestServiceVersion(string type);

        string GetDatabaseVersion();

        List<PlayerType> GetPlayerTypes(string pluginName);

        void ChangePlayerIdentifier(string oldPlayerIdentifier, string newPlayerIdentifier);

        void ClearChildMedia(int id);

        Player RegisterPlayer(Player registerPlayer);

        Screen RegisterScreen(Player player, Screen screen);

        Booking ResolveVideoBooking(string playerIdentifier, string mediaIdentifier);

        void StoreStatisticReport(List<StatisticReport> report);

        Stream GetMediaFile(Media mediaItem);

        void FinishMediaConversion(string identifier, Media mediaItem, bool isPrimaryConversion, string serverTaskId);

        void FinishBookingConversion(string identifier, Media videoMediaItem, int bookingId, string serverTaskId);

        /// <summary>
        /// Each of these four methods takes an Action delegate; the Action given to
        /// OnResourceChanged receives three strings.
        /// </summary>
        void OnPlayerEvent(Action<PlayerEvent> action);

        void OnDataSourceEvent(Action<DataSourceEvent> action);

        void OnResourceChanged(Action<string, string, string> action);

        void OnServiceEvent(Action<ServiceEvent> action);

        void DisconnectPlayer(string playerIdentifier);

        void DisconnectSmilPlayer(string playerIdentifier);

        void ConnectPlayer(string playerIdentifier);

        void ConnectSmilPlayer(string playerIdentifier);

        void DisconnectDataSource(string identifier);

        void ConnectDataSource(string identifier);

        void SetActiveSite(int siteId);

        /// <summary>
        /// replaceMediaId defaults to 0, mediaTypeId to null and synced to false, so callers may
        /// leave all three out along with communicationKey.
        /// </summary>
        Media UploadMedia(
            Stream stream,
            Media uploadMedia,
            bool synced = false,
            int replaceMediaId = 0,
            string communicationKey = null,
            int? mediaTypeId = null);

        Site GetActiveSite();

        Site GetRootSite(bool fullExpand = true, string query = null);

        TemplateTheme GetDefaultTemplateTheme(bool fullExpand = true, string query = null);

        int GetSiteTempFolderId();

        string ValidateMediaName(string name, int folderId);

        Media AddChildMedia(Stream stream, Media childMedia, int parentMediaId, bool replaceOriginal);

        /// <summary>
        /// Thumbnail upload has an int id overload and a string identifier overload, and T carries
        /// no constraint in either.
        /// </summary>
        void UploadThumbnail<T>(Stream stream, int resourceId, bool simulatedScreenshot);

        void UploadThumbnail<T>(Stream stream, string resourceIdentifier, bool simulatedScreenshot);

        /// <summary>
        /// Obsolete like StartOld, so calls raise a compiler warning; it returns another
        /// IServerConnection, and delaySignalRStart defaults to false.
        /// </summary>
        [Obsolete("It's going to be deleted in the next releases, do not use it!")]
        IServerConnection AssumeIdentity(int userId, bool delaySignalRStart = false);

        void SetTriggerStatus(int triggerId, bool status);

        List<Media> GetFolderMedia(int folderId);

        void ReplaceMedia(int orgMediaId, int newMediaId);

        Media UpgradeToSmartResource(int mediaId, string smartData, int mediaTypeId, int? templateCategoryId = null);

        /// <summary>
        /// The id overload lets callers leave out message, while the second overload takes a whole
        /// PlayerEvent.
        /// </summary>
        void TriggerPlayerEvent(int id, PlayerEventTypes playerEventTypes, string message = "");

        void TriggerPlayerEvent(PlayerEvent playerEvent);

        void TriggerDataSourceEvent(int id, DataSourceEventTypes eventType);

        Media GetMediaItemByUpgradeIdentifer(string upgradeIdentifier);

        void SetFavorite<T>(int resourceId, bool isFavorite, int? userId = null);

        UserEnvironment GetUserEnvironment();

        string Identifier { get; }

        string UserName { get; }

        void AddLogEvent(string resourceIdentifier, string message);

        void SaveMetaData(string identifier, List<MetaDataEntry> metaData);

        void SaveSettings(string identifier, SettingsDTO settings);

        Stream ActivateTriggerWithKey(string triggerName, string key, bool state);

        void SendPlayerConsoleMessage(string identifier, string subscriptionKey, string message);

        ScreenStatus GetScreenStatus();

        bool CheckShareLicenseForSite(string siteIdentifier);

        bool AuthorizeSharedScreenUsage(string playerIdentifier, string hashedPassword);

        void SubscribeForConversion();

        string GetMediaUrlByUpgradeIdentifier(Guid upgradeIdentifier);

        void UseRequestActiveSite();

        void UseLatestApiVersion();

        void UseRateLimit(bool value);

        void SkipResourceEvents();

        void SetMediaSyncInfo(string identifier, string originalMd5Checksum);
    }
}
