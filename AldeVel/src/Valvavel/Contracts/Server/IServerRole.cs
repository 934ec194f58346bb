/*
 * Role contract that extends IRole with server-side operations: player and feed lookup, segmented
 * playlists, events, triggers and global states, metadata and settings, server tasks, media
 * conversion and thumbnails. Most of its methods share a name with an IServerConnection method,
 * but several take fewer or different arguments, so the two signatures cannot be assumed to match.
 */
namespace Valvavel.Contracts.Server
{
    using AldeVel.Entities;
    using AldeVel.Models;
    using AldeVel.Models.Events;
    using AldeVel.Models.Feeds;
    using AldeVel.Models.Playlist;
    using AldeVel.Models.Settings;
    using System.Collections.Generic;
    using System.IO;

    public interface IServerRole : IRole
    {
        /// <summary>
        /// Both GetPlayer overloads require fullExpand to be passed, unlike
        /// IServerConnection.GetResource, where it defaults to true.
        /// </summary>
        Player GetPlayer(int id, bool fullExpand);

        Player GetPlayer(string identifier, bool fullExpand);

        Feed GetFeed(string identifier, bool fullExpand);

        List<PlaylistSegment> GetSegmentedPlaylist(string playerIdentifier, System.DateTimeOffset startTime, System.DateTimeOffset endTime, string extra = null);

        void AddLogEvent(string resourceIdentifier, string message);

        /// <summary>
        /// Here message has no default value, so every caller must pass it, unlike the matching
        /// IServerConnection overload.
        /// </summary>
        void TriggerPlayerEvent(int id, PlayerEventTypes playerEventTypes, string message);

        void TriggerPlayerEvent(PlayerEvent playerEvent);

        List<Trigger> GetPlayerTriggers(string playerIdentifier);

        List<GlobalState> GetPlayerGlobalStates(string playerIdentifier);

        void SetPlayerGlobalState(string playerIdentifier, string globalStateIdentifier, bool value);

        void SaveMetaData(string identifier, List<MetaDataEntry> metaData);

        void SaveSettings(string identifier, SettingsDTO settings);

        void ChangePlayerIdentifier(string oldPlayerIdentifier, string newPlayerIdentifier);

        void ClearChildMedia(int id);

        void ConnectSmilPlayer(string playerIdentifier);

        void DisconnectDataSource(string identifier);

        void DisconnectSmilPlayer(string playerIdentifier);

        void FailServerTask(string id, string serviceIdentifier);

        void FeedChanged(string url);

        /// <summary>
        /// Both conversion methods leave out the leading identifier string that their
        /// IServerConnection counterparts take.
        /// </summary>
        void FinishBookingConversion(Media videoMediaItem, int bookingId, string serverTaskId);

        void FinishMediaConversion(Media mediaItem, bool isPrimaryConversion, string serverTaskId);

        /// <summary>
        /// Takes only the task identifier, whereas the connection's FinishServerTask also takes an
        /// identifier before it.
        /// </summary>
        void FinishServerTask(string taskIdentifier);

        void SetMediaStatus(int mediaId, int mediaStatus);

        List<string> GetServicePlayerIdentifiers();

        List<Player> GetServicePlayers(string serviceIdentifier);

        void KeepAliveServerTask(string identifier);

        void PromoteToPrimary(string identifier);

        ServerTask RequestWork(string identifier, ServerTaskTypes serverTaskTypes, string filter, int maxWeight);

        Booking ResolveVideoBooking(string playerIdentifier, string mediaIdentifier);

        void StoreStatisticReport(List<StatisticReport> report);

        /// <summary>
        /// Non-generic form: the resource type is passed as a string, and the int id and the string
        /// identifier come in a single call, whereas the connection splits them across two generic
        /// overloads.
        /// </summary>
        void UploadThumbnail(int resourceId, string resourceIdentifier, string resourceType, Stream fileContents, bool simulatedScreenshot);

        void SendPlayerConsoleMessage(string identifier, string subscriptionKey, string message);

        string ValidateMediaName(string name, int folderId);
    }
}
