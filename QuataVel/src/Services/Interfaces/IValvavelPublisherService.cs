using AldeVel.Models;
using AldeVel.Models.Base;
using AldeVel.Models.Events;
using AldeVel.Models.Playlist;
using Valvavel.Shared.Enums;
using MediaStatuses = Valvavel.Shared.Enums.MediaStatuses;
using Valvavel.Shared.Models.Server.Media.Out;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace QuataVel.Services.Interfaces
{
    /// <summary>
    /// Contract for one Publisher connection: REST calls for entities and media, plus a real-time
    /// channel for data source and service events. Implementations are expected to expose readiness
    /// flags so callers can check state before calling.
    /// </summary>
    public interface IValvavelPublisherService
    {
        /// <summary>
        /// The immutable identifier for this Service. GUIDs are stored as string to simplify & standardize serialization.
        /// </summary>
        string Identifier { get;  }
        /// <summary>
        /// Readiness of the API connection; the real-time flag is separate, so REST calls can be
        /// ready while the event channel is not.
        /// </summary>
        bool IsConnectionReady { get; }
        bool IsRealtimeConnectionReady { get;  }

        Task CheckAuthorization(CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves the resource from the Publisher API.
        /// </summary>
        /// <typeparam name="T">AldeVel.Models.Base.Entity</typeparam>
        /// <param name="id">The unique ID of the base entity.</param>
        /// <param name="fullExpand">True: allows API endpoint to expand the model's nested entities (for this instance only).</param>
        /// <param name="query">Ignored if empty. Used to filter which fields/relations to retrieve from the API.</param>
        /// <param name="cancellationToken"></param>
        /// <returns>AldeVel.Models.Base.Entity</returns>
        Task<T> GetResource<T>(int id, bool fullExpand = true, string query = "", CancellationToken cancellationToken = default);

        /// <summary>
        /// Lookup by string identifier instead of numeric ID; unlike the int overload it takes no
        /// query filter.
        /// </summary>
        Task<T> GetResource<T>(string identifier, bool fullExpand = true, CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves a collection of resources from the Publisher API.
        /// </summary>
        /// <typeparam name="T">AldeVel.Models.Base.Entity</typeparam>
        /// <param name="query">Ignored if empty. Used to filter results.</param>
        /// <returns>List of AldeVel.Models.Base.Entity</returns>
        Task<List<T>> GetResources<T>(string query = "", CancellationToken cancellationToken = default);

        /// <summary>
        /// Validates and saves new property values to the specified resource via the Publisher API.
        /// </summary>
        /// <typeparam name="T">AldeVel.Models.Base.Entity</typeparam>
        /// <param name="resource">The resource to save changes to.</param>
        /// <param name="query">Ignored if empty. Used to identified requested validations (required_{validator}).</param>
        /// <returns></returns>
        Task SaveResource<T>(T resource, string query = "") where T : Entity;

        Task<T> CreateResource<T>(T newResource, bool fullExpand = true, string query = "", CancellationToken cancellationToken = default) where T : Entity;
        /// <summary>
        /// Returns whether the delete succeeded rather than throwing on refusal; force is passed
        /// through to the API.
        /// </summary>
        Task<bool> DeleteResource<T>(int id, bool force = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// Segments are read for all listed layers within the start to end window in one call.
        /// </summary>
        Task<List<BookingOccurrence>> GetLayerBookingSegments(List<int> layerIds, DateTimeOffset start, DateTimeOffset end, CancellationToken cancellationToken = default);

        Task<List<DataSource>> GetServiceDataSources(string identifier, CancellationToken cancellationToken = default);

        /// <summary>
        /// replaceMediaId of zero and a null communicationKey are the defaults, meaning no
        /// replacement and no key are sent.
        /// </summary>
        Task<Media> UploadMedia(Stream stream, Media uploadMedia, bool synced = false, int replaceMediaId = 0, string communicationKey = null, CancellationToken cancellationToken = default);

        Task<Site> GetActiveSite(CancellationToken cancellationToken = default);

        Task<ServiceVersion> GetLatestServiceVersion(string type, CancellationToken cancellationToken = default);

        /// <summary>
        /// Media calls take both the item and the owning site identifier, so an item is addressed
        /// within its site.
        /// </summary>
        Task<MediaItemModel> GetMediaAsync(Guid mediaItemIdentifier, Guid ownerSiteIdentifier, bool includeMetaData = false, bool includeSettings = false, CancellationToken cancellationToken = default);
        Task<MediaStatuses> GetMediaConversionStatusAsync(Guid mediaItemIdentifier, Guid ownerSiteIdentifier, CancellationToken cancellationToken = default);
        Task SetMediaMd5Checksum(Guid mediaItemIdentifier, Guid ownerSiteIdentifier, string md5Checksum, CancellationToken cancellationToken = default);
        Task MarkMediaAsSynchronized(Guid mediaItemIdentifier, Guid ownerSiteIdentifier, CancellationToken cancellationToken = default);

        void Stop();

        /// <summary>
        /// Registers a handler for pushed data source events; pairs with ConnectDataSource and
        /// DisconnectDataSource.
        /// </summary>
        void OnDataSourceEvent(Action<DataSourceEvent> action);
        void OnServiceEvent(Action<ServiceEvent> action);
        void ConnectDataSource(string identifier);
        void DisconnectDataSource(string identifier);
        /// <summary>
        /// Opens the real-time connection against the given service root URL.
        /// </summary>
        void StartSignalRConnection(string serviceRootUrl);

        void AddLogEvent(string resourceIdentifier, string message);
    }
}
