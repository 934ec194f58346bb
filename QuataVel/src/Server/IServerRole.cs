/*
 * Server role contract built on IRole. Server tasks are addressed by int id and can be requested
 * with type, filter and weight limits, kept alive, finished or failed. Players and data sources
 * are addressed by string identifiers and can be connected, disconnected or renamed. Media and
 * booking conversion results, metadata, settings, thumbnails, console messages, feed changes and
 * log events are passed in through it.
 */
using System.Collections.Generic;
using System.IO;
using AldeVel.Models;
using AldeVel.Models.Settings;

namespace QuataVel.Server
{
    public interface IServerRole : IRole
    {
        void AddLogEvent(string resourceIdentifier, string message);

        List<Trigger> GetPlayerTriggers(string playerIdentifier);

        void SaveMetaData(string identifier, List<MetaDataEntry> metaData);

        void SaveSettings(string identifier, SettingsDTO settings);

        void ChangePlayerIdentifier(string oldPlayerIdentifier, string newPlayerIdentifier);

        void ClearChildMedia(int id);

        void ConnectSmilPlayer(string playerIdentifier);

        void DisconnectDataSource(string identifier);

        void DisconnectSmilPlayer(string playerIdentifier);

        void FailServerTask(int id);

        void FeedChanged(string url);

        void FinishBookingConversion(Media videoMediaItem, int bookingId, int serverTaskId);

        void FinishMediaConversion(Media mediaItem, bool isPrimaryConversion, int serverTaskId);

        void FinishServerTask(int id);

        List<string> GetServicePlayerIdentifiers();

        void KeepAliveServerTask(int id);

        void PromoteToPrimary(string identifier);

        ServerTask RequestWork(string identifier, ServerTaskTypes serverTaskTypes, string filter, int maxWeight);

        void UploadThumbnail(int resourceId, string resourceType, Stream fileContents, bool simulatedScreenshot);

        void SendPlayerConsoleMessage(string identifier, string subscriptionKey, string message);
    }
}
