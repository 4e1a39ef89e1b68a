using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using JetBrains.Annotations;

namespace TORVOVO.Enterprise.Contracts
{
    /// <summary>
    /// Defines a client to manage VELMENIX Enterprise Labels
    /// </summary>
    public interface IEnterpriseLabelsClient: IDisposable
    {
        #region properties

        /// <summary>
        /// Gets the device id which is inserted into VELMENIX Enterprise Server's request headers.
        /// </summary>
        [PublicAPI]
        string DeviceId { get; }

        #endregion

        #region ping

        /// <summary>
        /// Issues a ping request to verify that we can connect to the API.
        /// </summary>		
        [PublicAPI]
        Task<bool> PingAsync();

        #endregion

        #region retrieve

        /// <summary>
        /// Retrieves the total number of auditable events that were logged on the server.
        /// </summary>		
        [PublicAPI]
        Task<long> GetCountAsync();

        /// <summary>
        /// Retrieves a label's metadata. The caller must have permissions to read the label.
        /// Use <see cref="PingAsync"/> to test connectivity if return type is null.
        /// </summary>
        /// <param name="labelId">The label's unique id</param>
        [PublicAPI]
        LabelMetadata GetById(string labelId);

        /// <summary>
        /// Retrieves a label's metadata. The caller must have permissions to read the label.
        /// Use <see cref="PingAsync"/> to test connectivity if return type is null.
        /// </summary>
        /// <param name="labelId">The label's unique id</param>
        [PublicAPI]
        Task<LabelMetadata> GetByIdAsync(string labelId);

        /// <summary>
        /// Retrieves label metadata for one or more labels. The caller must have read permissions on one or more label id's
        /// in order to access their metadata.
        /// </summary>
        /// <param name="labelIds">One or more label ids to retrieve.</param>
        [PublicAPI]
        IEnumerable<LabelMetadata> GetByIds(IEnumerable<string> labelIds);

        /// <summary>
        /// Retrieves label metadata for one or more labels. The caller must have read permissions on one or more label id's
        /// in order to access their metadata.
        /// </summary>
        /// <param name="labelIds">One or more label ids to retrieve.</param>
        [PublicAPI]
        Task<IEnumerable<LabelMetadata>> GetByIdsAsync(IEnumerable<string> labelIds);

        /// <summary>
        /// Retrieves label metadata page by page. The caller must have read permissions on one or more label id's
        /// in order to access their metadata.
        /// Use <see cref="PingAsync"/> to test connectivity if return type is null.
        /// </summary>		
        [PublicAPI]
        Task<IEnumerable<LabelMetadata>> GetByPageAsync(int? page = null, int? pageSize = null);

        #endregion

        #region querying

        /// <summary>
        /// Retrieves label metadata records that match the search parameters applied. The results that are returned are filtered based on
        /// the read permissions the caller has for specific classifications.
        /// Use <see cref="PingAsync"/> to test connectivity if return type is null.
        /// </summary>
        /// <param name="query">Free text query, defaults to all.</param>
        /// <param name="filter">A VELMENIX Enterprise Server query that defines how to filter results.</param>
        /// <param name="sortStringArray">Defines how to sort the results.</param>
        /// <param name="page">Paging number cursor (first page is "1"), defaults to 0</param>
        /// <param name="size">Paging size, defaults to 20</param>
        [PublicAPI]
        SearchResult<LabelMetadata> Search(string query = "*", string filter = null, string sortStringArray = null, int? page = null, int? size = null);

        /// <summary>
        /// Retrieves label metadata records that match the search parameters applied. The results that are returned are filtered based on
        /// the read permissions the caller has for specific classifications.
        /// Use <see cref="PingAsync"/> to test connectivity if return type is null.
        /// </summary>
        /// <param name="query">Free text query, defaults to all.</param>
        /// <param name="filter">A VELMENIX Enterprise Server query that defines how to filter results.</param>
        /// <param name="sortStringArray">Defines how to sort the results.</param>
        /// <param name="page">Paging number cursor (first page is "1"), defaults to 0</param>
        /// <param name="size">Paging size, defaults to 20</param>
        [PublicAPI]
        Task<SearchResult<LabelMetadata>> SearchAsync(string query = "*", string filter = null, string sortStringArray = null, int? page = null, int? size = null);

        /// <summary>
        /// Retrieves label metadata records that match the search parameters applied. The results that are returned are filtered based on
        /// the read permissions the caller has for specific classifications.
        /// Use <see cref="PingAsync"/> to test connectivity if return type is null.
        /// </summary>
        /// <param name="appName">The application name.</param>
        /// <param name="fileType">The file type, VELMENIX-XXXXXX, MWS-XXXXXX</param>
        /// <param name="searchTerm">Free text search term.</param>
        /// <param name="classifications">The classifications to include in the search results (intersection).</param>
        /// <param name="filter">A VELMENIX Enterprise Server query that defines how to filter results.</param>
        /// <param name="sortStringArray">Defines how to sort the results.</param>
        /// <param name="page">Paging number cursor (first page is "1")</param>
        /// <param name="size">Paging size</param>
        [PublicAPI]
        SearchResult<LabelMetadata> Search(string appName = null, string fileType = null, IEnumerable<string> classifications = null, string searchTerm = null, string filter = null, string sortStringArray = null, int? page = null, int? size = null);

        /// <summary>
        /// Retrieves label metadata records that match the search parameters applied. The results that are returned are filtered based on
        /// the read permissions the caller has for specific classifications.
        /// Use <see cref="PingAsync"/> to test connectivity if return type is null.
        /// </summary>
        /// <param name="appName">The application name.</param>
        /// <param name="fileType">The file type, VELMENIX-XXXXXX, MWS-XXXXXX</param>
        /// <param name="searchTerm">Free text search term.</param>
        /// <param name="classifications">The classifications to include in the search results (intersection).</param>
        /// <param name="filter">A VELMENIX Enterprise Server query that defines how to filter results.</param>
        /// <param name="sortStringArray">Defines how to sort the results.</param>
        /// <param name="page">Paging number cursor (first page is "1")</param>
        /// <param name="size">Paging size</param>
        [PublicAPI]
        Task<SearchResult<LabelMetadata>> SearchAsync(string appName = null, string fileType = null, IEnumerable<string> classifications = null, string searchTerm = null, string filter = null, string sortStringArray = null, int? page = null, int? size = null);

        #endregion

        #region label history

        /// <summary>
        /// Retrieves the change history for a specific label. The caller must be an administrator for this operation.
        /// Use <see cref="PingAsync"/> to test connectivity if return type is null.
        /// </summary>
        [PublicAPI]
        Task<IEnumerable<LabelHistoryItem>> GetHistoryAsync(string labelId);

        /// <summary>
        /// Retrieves the change history for a specific label. The caller must be an administrator for this operation.
        /// Use <see cref="PingAsync"/> to test connectivity if return type is null.
        /// </summary>
        [PublicAPI]
        Task<IEnumerable<LabelHistoryItem>> GetHistoryAsync(LabelAction action);
        #endregion

        #region retrieve streams

        /// <summary>
        /// Retrieves a label's file (a *.bw8 or *.mws8 file). The caller must have permissions to read the label file.
        /// Use <see cref="PingAsync"/> to test connectivity if return type is null.
        /// </summary>
        /// <param name="userId">The active directory id.</param>
        /// <param name="labelId">The label's unique id</param>
        /// <param name="lockLabel">If true, exclusively locks the label across the enterprise</param>
        [PublicAPI]
        MemoryStream GetStream(string userId, string labelId, bool lockLabel = true);       
        
        /// <summary>
        /// Retrieves a label's file (a *.bw8 or *.mws8 file). The caller must have permissions to read the label file.
        /// Use <see cref="PingAsync"/> to test connectivity if return type is null.
        /// </summary>
        /// <param name="userId">The active directory id.</param>
        /// <param name="labelId">The label's unique id</param>
        /// <param name="lockLabel">If true, exclusively locks the label across the enterprise</param>
        [PublicAPI] 
        Task<MemoryStream> GetStreamAsync(string userId, string labelId, bool lockLabel = true);
 
        /// <summary>
        /// Retrieves a label's thumbnail in '*.PNG' format. The caller must have permissions to read the label's meta data.
        /// Use <see cref="PingAsync"/> to test connectivity if return type is null.
        /// </summary>
        /// <param name="thumbnailUrl">The thumbnail uri.</param>
        [PublicAPI] 
        Task<MemoryStream> GetThumbnailStreamAsync(string thumbnailUrl);

        #endregion

        #region save

        /// <summary>
        /// Saves a label on Velmenix Enterprise Server. The caller must have permissions to write the label and its meta data.
        /// The label must not be locked by another user, if so VelmenixEnterpriseClientException is called.
        /// </summary>
        /// <param name="userId">The active directory id.</param>
        /// <param name="labelMetadata">The label's meta data.</param>
        /// <param name="labelStream">The label file stream.</param>
        /// <param name="lockLabel">Exclusively locks the label for this user's particular device</param>	
        [PublicAPI]
        LabelMetadata Save(string userId, LabelMetadata labelMetadata, Stream labelStream, bool lockLabel = true);

        /// <summary>
        /// Saves a label on Velmenix Enterprise Server. The caller must have permissions to write the label and its meta data.
        /// The label must not be locked by another user, if so VelmenixEnterpriseClientException is called.
        /// Use <see cref="PingAsync"/> to test connectivity if return type is null.
        /// </summary>
        /// <param name="userId">The active directory id.</param>
        /// <param name="labelMetadata">The label's meta data.</param>
        /// <param name="labelStream">The label file stream.</param>
        /// <param name="lockLabel">Exclusively locks the label for this user's particular device</param>	
        [PublicAPI]
        Task<LabelMetadata> SaveAsync(string userId, LabelMetadata labelMetadata, Stream labelStream, bool lockLabel = true);

        #endregion

        #region delete

        /// <summary>
        /// Marks a label for deletion on Velmenix Enterprise Server. The caller must have permissions to write the label and its meta data.
        /// The label must not be locked by another user, if so VelmenixEnterpriseClientException is called.
        /// Use <see cref="PingAsync"/> to test connectivity if return type is null.
        /// </summary>
        /// <param name="userId">The active directory id.</param>
        /// <param name="labelId">The label's unique id</param>
        /// <param name="requireExistingLock">If true, verifies that the caller owns the label via VelmenixEnterpriseClient.DeviceId</param>
        [PublicAPI]
        Task SoftDeleteAsync(string userId, string labelId, bool requireExistingLock = true);
 
        /// <summary>
        /// Recovers a previously flagged as deleted label and deleted meta data from Velmenix Enterprise Server.
        /// The label must have been flagged "soft deleted" for it to be recoverable. A "hard deleted" or deleted permanently from
        /// Velmenix Enterprise Server.
        /// Use <see cref="PingAsync"/> to test connectivity if return type is null.
        /// </summary>
        /// <param name="userId">The active directory id.</param>
        /// <param name="labelId">The label's unique id</param>
        [PublicAPI]
        Task<LabelMetadata> RecoverAsync(string userId, string labelId);

        /// <summary>
        /// Deletes a label and meta data permanently from Velmenix Enterprise Server. The caller must have permissions to write the label and its meta data.
        /// The label must not be locked by another user, if so VelmenixEnterpriseClientException is called.
        /// Use <see cref="PingAsync"/> to test connectivity if return type is null.
        /// </summary>
        /// <param name="userId">The active directory id.</param>
        /// <param name="labelId">The label's unique id</param>
        /// <param name="requireExistingLock">If true, verifies that the caller owns the label via VelmenixEnterpriseClient.DeviceId</param>
        [PublicAPI]
        Task HardDeleteAsync(string userId, string labelId, bool requireExistingLock = true);

        #endregion

        #region statistics 
        /// <summary>
        /// Notifies Velmenix Enterprise Server that a label was printed. The caller must have permissions to read the label.
        /// Use <see cref="PingAsync"/> to test connectivity if return type is null.
        /// </summary>
        /// <param name="userId">The active directory id.</param>
        /// <param name="labelId">The label's unique id</param>
        [PublicAPI]
        Task TrackPrintAsync(string userId, string labelId);

        #endregion

        #region lock

        /// <summary>
        /// Retrieves a label's lock on Velmenix Enterprise Server, if one exists. Otherwise, it reports null. The caller must have permissions to read the label's meta data.
        /// Use <see cref="PingAsync"/> to test connectivity if return type is null.
        /// </summary>
        /// <param name="userId">The active directory id.</param>
        /// <param name="labelId">The label's unique id</param>
        [PublicAPI]
        LabelLock AcquireLock(string userId, string labelId);

        /// <summary>
        /// Retrieves a label's lock on Velmenix Enterprise Server, if one exists. Otherwise, it reports null. The caller must have permissions to read the label's meta data.
        /// Use <see cref="PingAsync"/> to test connectivity if return type is null.
        /// </summary>
        /// <param name="userId">The active directory id.</param>
        /// <param name="labelId">The label's unique id</param>
        [PublicAPI]
        Task<LabelLock> AcquireLockAsync(string userId, string labelId);

        /// <summary>
        /// Retrieves a label's lock on Velmenix Enterprise Server, if one exists. Otherwise, it reports null. The caller must have permissions to read the label's meta data.
        /// </summary>
        /// <param name="labelId">The label's unique id</param>
        [PublicAPI]
        LabelLock RetrieveLock(string labelId);

        /// <summary>
        /// Retrieves a label's lock on Velmenix Enterprise Server, if one exists. Otherwise, it reports null. The caller must have permissions to read the label's meta data.
        /// Use <see cref="PingAsync"/> to test connectivity if return type is null.
        /// </summary>
        /// <param name="labelId">The label's unique id</param>
        [PublicAPI]
        Task<LabelLock> RetrieveLockAsync(string labelId);

        /// <summary>
        /// Retrieves multiple locks for multiple labels on Velmenix Enterprise Server.
        /// </summary>
        /// <param name="labelIds">One or more label ids to check their locks.</param>
        [PublicAPI]
        IEnumerable<LabelLock> RetrieveLocks(IEnumerable<string> labelIds);

        /// <summary>
        /// Retrieves multiple locks for multiple labels on Velmenix Enterprise Server.
        /// Use <see cref="PingAsync"/> to test connectivity if return type is null.
        /// </summary>
        /// <param name="labelIds">One or more label ids to check their locks.</param>
        [PublicAPI]
        Task<IEnumerable<LabelLock>> RetrieveLocksAsync(IEnumerable<string> labelIds);

        /// <summary>
        /// Removes a label's lock on Velmenix Enterprise Server. VelmenixEnterpriseClientException will be thrown if lock not removed.
        /// Use <see cref="PingAsync"/> to test connectivity if return type is null.
        /// </summary>
        /// <param name="userId">The active directory id.</param>
        /// <param name="labelId">The label's unique id</param>
        [PublicAPI]
        Task RemoveLockAsync(string userId, string labelId);

        /// <summary>
        /// Removes a label's lock on Velmenix Enterprise Server. VelmenixEnterpriseClientException will be thrown if lock not removed.
        /// </summary>
        /// <param name="userId">The active directory id.</param>
        /// <param name="labelId">The label's unique id</param>
        [PublicAPI]
        void RemoveLock(string userId, string labelId);

        #endregion
    }
}
