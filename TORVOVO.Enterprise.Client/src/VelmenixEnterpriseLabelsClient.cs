using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using LabelData = Syranex.Enterprise.Gateway.Contracts.LabelData;
using LabelDataHistoryRecord = Syranex.Enterprise.Gateway.Contracts.LabelDataHistoryRecord;
using Syranex.Gateway.Client;
using TORVOVO.Enterprise.Contracts;
using static TORVOVO.Enterprise.Client.GatewayConnection;


using ILogger = TORVOVO.Enterprise.Contracts.ILogger;

namespace TORVOVO.Enterprise.Client {
  /// <summary>
  /// The labels service of the enterprise gateway for one signed-in user of one company. Gateway
  /// failures are logged and thrown as VelmenixEnterpriseClientException.
  /// </summary>
  public sealed class VelmenixEnterpriseLabelsClient : IEnterpriseLabelsClient {
    private const string Labels = "api/labels";

    private readonly GatewayConnection _gateway;
    private readonly ILogger _logger;

    public VelmenixEnterpriseLabelsClient(string gatewayUrl, string accessToken, string companyId, ILogger logger = null) {
      // The device id is read once and sent with every request of this client.
      DeviceId = DeviceIdentity.Current;
      _logger = logger ?? new DefaultClientLogger();
      _gateway = new GatewayConnection(gatewayUrl, accessToken, companyId, DeviceId);
    }

    public string DeviceId { get; }

    public async Task<bool> PingAsync() {
      try {
        // Any exception counts as a failed ping, not only gateway errors. A 404 counts as success
        // because SendForBytesAsync returns null for it.
        await _gateway.SendForBytesAsync(HttpMethod.Get, "api/ping").ConfigureAwait(false);
        return true;
      }
      catch (Exception ex) {
        _logger.Warn("Enterprise gateway ping failed", ex);
        return false;
      }
    }

    public Task<long> GetCountAsync() {
      // A 404 or empty body gives a count of 0.
      return Call("count labels", () => _gateway.SendAsync<long>(HttpMethod.Get, Labels + "/count"));
    }

    public LabelMetadata GetById(string labelId) => Wait(GetByIdAsync(labelId));

    public async Task<LabelMetadata> GetByIdAsync(string labelId) {
      // The id is escaped as one path segment, so a "/" in it adds no segment. A 404 gives null.
      var data = await Call("get label " + labelId.ForMsg(), () => _gateway.SendAsync<LabelData>(HttpMethod.Get, Labels + "/" + Uri.EscapeDataString(labelId))).ConfigureAwait(false);
      return data?.MapToLabelMetadata();
    }

    public IEnumerable<LabelMetadata> GetByIds(IEnumerable<string> labelIds) => Wait(GetByIdsAsync(labelIds));

    public async Task<IEnumerable<LabelMetadata>> GetByIdsAsync(IEnumerable<string> labelIds) {
      // The ids go in the POST body rather than the URL. Null ids send an empty array, and a 404
      // gives an empty result.
      var data = await Call("get labels", () => _gateway.SendAsync<LabelData[]>(HttpMethod.Post, Labels + "/byids", labelIds?.ToArray() ?? new string[0])).ConfigureAwait(false);
      return (data ?? new LabelData[0]).Select(d => d.MapToLabelMetadata()).ToArray();
    }

    public async Task<IEnumerable<LabelMetadata>> GetByPageAsync(int? page = null, int? pageSize = null) {
      // A null page or size is left out of the query.
      var data = await Call("get label page", () => _gateway.SendAsync<LabelData[]>(HttpMethod.Get, GatewayConnection.Query(Labels, ("page", page), ("size", pageSize)))).ConfigureAwait(false);
      return (data ?? new LabelData[0]).Select(d => d.MapToLabelMetadata()).ToArray();
    }

    public SearchResult<LabelMetadata> Search(string query = "*", string filter = null, string sortStringArray = null, int? page = null, int? size = null)
      => Wait(SearchAsync(query, filter, sortStringArray, page, size));

    public async Task<SearchResult<LabelMetadata>> SearchAsync(string query = "*", string filter = null, string sortStringArray = null, int? page = null, int? size = null) {
      // A null query becomes "*", the same as the default.
      var path = GatewayConnection.Query(Labels + "/search", ("query", query ?? "*"), ("filter", filter), ("sort", sortStringArray), ("page", page), ("size", size));
      var result = await Call("search labels", () => _gateway.SendAsync<Syranex.Enterprise.Gateway.Contracts.SearchResult<LabelData>>(HttpMethod.Get, path)).ConfigureAwait(false);
      // A 404 or empty body maps from an empty gateway result rather than returning null.
      return (result ?? new Syranex.Enterprise.Gateway.Contracts.SearchResult<LabelData>()).MapToSearchResult();
    }

    public SearchResult<LabelMetadata> Search(string appName = null, string fileType = null, IEnumerable<string> classifications = null, string searchTerm = null, string filter = null, string sortStringArray = null, int? page = null, int? size = null)
      => Wait(SearchAsync(appName, fileType, classifications, searchTerm, filter, sortStringArray, page, size));

    /// <summary>
    /// The field filter (app, file type, classifications) and the given filter must both hold; the
    /// search term becomes a wildcard query over the label's text fields.
    /// </summary>
    public Task<SearchResult<LabelMetadata>> SearchAsync(string appName = null, string fileType = null, IEnumerable<string> classifications = null, string searchTerm = null, string filter = null, string sortStringArray = null, int? page = null, int? size = null) {
      // Blank filters are dropped. Two remaining filters F and G become "F and G"; none gives a
      // null filter.
      var filters = new[] { EnterpriseSearchQueryBuilder.CreateFieldFilter(appName, fileType, classifications), filter }
        .Where(f => !string.IsNullOrWhiteSpace(f)).ToArray();
      // When the builder returns null, the query falls back to "*".
      var query = EnterpriseSearchQueryBuilder.CreateWildCardQuery(searchTerm) ?? "*";
      return SearchAsync(query, filters.Length == 0 ? null : string.Join(" and ", filters), sortStringArray, page, size);
    }

    public async Task<IEnumerable<LabelHistoryItem>> GetHistoryAsync(string labelId) {
      var records = await Call("get history of " + labelId.ForMsg(), () => _gateway.SendAsync<LabelDataHistoryRecord[]>(HttpMethod.Get, Labels + "/" + Uri.EscapeDataString(labelId) + "/history")).ConfigureAwait(false);
      return (records ?? new LabelDataHistoryRecord[0]).Select(r => r.MapToLabelHistoryItem()).ToArray();
    }

    public async Task<IEnumerable<LabelHistoryItem>> GetHistoryAsync(LabelAction action) {
      var path = GatewayConnection.Query(Labels + "/history", ("action", action.MapToLabelAction()));
      var records = await Call("get history", () => _gateway.SendAsync<LabelDataHistoryRecord[]>(HttpMethod.Get, path)).ConfigureAwait(false);
      return (records ?? new LabelDataHistoryRecord[0]).Select(r => r.MapToLabelHistoryItem()).ToArray();
    }

    public MemoryStream GetStream(string userId, string labelId, bool lockLabel = true) => Wait(GetStreamAsync(userId, labelId, lockLabel));

    public async Task<MemoryStream> GetStreamAsync(string userId, string labelId, bool lockLabel = true) {
      // lock defaults to true, so reading content also locks the label unless the caller passes
      // false.
      var path = GatewayConnection.Query(Labels + "/" + Uri.EscapeDataString(labelId) + "/content", ("userId", userId), ("lock", lockLabel));
      var bytes = await Call("get content of " + labelId.ForMsg(), () => _gateway.SendForBytesAsync(HttpMethod.Get, path)).ConfigureAwait(false);
      // A 404 gives null, not an empty stream.
      return bytes == null ? null : new MemoryStream(bytes);
    }

    public async Task<MemoryStream> GetThumbnailStreamAsync(string thumbnailUrl) {
      // The URL is used as given. A relative one resolves against the gateway base; an absolute
      // one is requested with the same default headers.
      var bytes = await Call("get thumbnail", () => _gateway.SendForBytesAsync(HttpMethod.Get, thumbnailUrl)).ConfigureAwait(false);
      return bytes == null ? null : new MemoryStream(bytes);
    }

    public LabelMetadata Save(string userId, LabelMetadata labelMetadata, Stream labelStream, bool lockLabel = true)
      => Wait(SaveAsync(userId, labelMetadata, labelStream, lockLabel));

    /// <summary>Sends the metadata and the label file together; returns the stored metadata.</summary>
    public async Task<LabelMetadata> SaveAsync(string userId, LabelMetadata labelMetadata, Stream labelStream, bool lockLabel = true) {
      // Both arguments are checked before anything is read from the stream.
      if (labelMetadata == null) throw new ArgumentNullException(nameof(labelMetadata));
      if (labelStream == null) throw new ArgumentNullException(nameof(labelStream));

      byte[] content;
      // The stream is copied into memory from its current position, so the length below matches
      // the bytes sent.
      using (var buffer = new MemoryStream()) {
        await labelStream.CopyToAsync(buffer).ConfigureAwait(false);
        content = buffer.ToArray();
      }

      var data = labelMetadata.MapToLabelData();
      // The length comes from the copied bytes, whatever the metadata carried.
      data.LabelFileLengthInBytes = content.LongLength;
      var path = GatewayConnection.Query(Labels, ("userId", userId), ("lock", lockLabel));
      // The upload is one JSON body. Newtonsoft writes the byte array as base64, so every 3 bytes
      // of file take 4 characters.
      var saved = await Call("save label " + labelMetadata.Name.ForMsg(), () => _gateway.SendAsync<LabelData>(HttpMethod.Put, path, new LabelUpload { Label = data, Content = content })).ConfigureAwait(false);
      // A 404 gives null.
      return saved?.MapToLabelMetadata();
    }

    public Task SoftDeleteAsync(string userId, string labelId, bool requireExistingLock = true) {
      // requireLock defaults to true, so the delete expects the label to be locked already unless
      // the caller passes false.
      var path = GatewayConnection.Query(Labels + "/" + Uri.EscapeDataString(labelId), ("userId", userId), ("requireLock", requireExistingLock));
      // Any response body is discarded; only success or the mapped exception matters.
      return Call("delete label " + labelId.ForMsg(), () => _gateway.SendForBytesAsync(HttpMethod.Delete, path));
    }

    public async Task<LabelMetadata> RecoverAsync(string userId, string labelId) {
      var path = GatewayConnection.Query(Labels + "/" + Uri.EscapeDataString(labelId) + "/recover", ("userId", userId));
      var data = await Call("recover label " + labelId.ForMsg(), () => _gateway.SendAsync<LabelData>(HttpMethod.Post, path)).ConfigureAwait(false);
      return data?.MapToLabelMetadata();
    }

    public Task HardDeleteAsync(string userId, string labelId, bool requireExistingLock = true) {
      // Differs from SoftDeleteAsync only in the "/hard" path segment.
      var path = GatewayConnection.Query(Labels + "/" + Uri.EscapeDataString(labelId) + "/hard", ("userId", userId), ("requireLock", requireExistingLock));
      return Call("purge label " + labelId.ForMsg(), () => _gateway.SendForBytesAsync(HttpMethod.Delete, path));
    }

    public Task TrackPrintAsync(string userId, string labelId) {
      var path = GatewayConnection.Query(Labels + "/" + Uri.EscapeDataString(labelId) + "/prints", ("userId", userId));
      return Call("track print of " + labelId.ForMsg(), () => _gateway.SendForBytesAsync(HttpMethod.Post, path));
    }

    public LabelLock AcquireLock(string userId, string labelId) => Wait(AcquireLockAsync(userId, labelId));

    public async Task<LabelLock> AcquireLockAsync(string userId, string labelId) {
      var path = GatewayConnection.Query(Labels + "/" + Uri.EscapeDataString(labelId) + "/lock", ("userId", userId));
      // A 404 gives null.
      var labelLock = await Call("lock label " + labelId.ForMsg(), () => _gateway.SendAsync<Syranex.Enterprise.Gateway.Contracts.LabelLock>(HttpMethod.Post, path)).ConfigureAwait(false);
      return labelLock?.MapToLabelLock();
    }

    public LabelLock RetrieveLock(string labelId) => Wait(RetrieveLockAsync(labelId));

    public async Task<LabelLock> RetrieveLockAsync(string labelId) {
      var labelLock = await Call("get lock of " + labelId.ForMsg(), () => _gateway.SendAsync<Syranex.Enterprise.Gateway.Contracts.LabelLock>(HttpMethod.Get, Labels + "/" + Uri.EscapeDataString(labelId) + "/lock")).ConfigureAwait(false);
      return labelLock?.MapToLabelLock();
    }

    public IEnumerable<LabelLock> RetrieveLocks(IEnumerable<string> labelIds) => Wait(RetrieveLocksAsync(labelIds));

    public async Task<IEnumerable<LabelLock>> RetrieveLocksAsync(IEnumerable<string> labelIds) {
      // The ids go in the POST body. Null ids send an empty array, and a 404 gives an empty
      // result.
      var locks = await Call("get locks", () => _gateway.SendAsync<Syranex.Enterprise.Gateway.Contracts.LabelLock[]>(HttpMethod.Post, Labels + "/locks", labelIds?.ToArray() ?? new string[0])).ConfigureAwait(false);
      return (locks ?? new Syranex.Enterprise.Gateway.Contracts.LabelLock[0]).Select(l => l.MapToLabelLock()).ToArray();
    }

    public Task RemoveLockAsync(string userId, string labelId) {
      var path = GatewayConnection.Query(Labels + "/" + Uri.EscapeDataString(labelId) + "/lock", ("userId", userId));
      return Call("unlock label " + labelId.ForMsg(), () => _gateway.SendForBytesAsync(HttpMethod.Delete, path));
    }

    /// <summary>
    /// Blocks the calling thread until the unlock finishes or throws.
    /// </summary>
    public void RemoveLock(string userId, string labelId) => Wait(RemoveLockAsync(userId, labelId));

    public void Dispose() {
      _gateway.Dispose();
    }

    /// <summary>
    /// Routes every call through the shared logging and exception mapping.
    /// </summary>
    private Task<T> Call<T>(string what, Func<Task<T>> call) => GatewayConnection.CallAsync(_logger, what, call);
  }

  /// <summary>A label save: its metadata and its file.</summary>
  public sealed class LabelUpload {
    public LabelData Label { get; set; }
    public byte[] Content { get; set; }
  }
}
