using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Syranex.Gateway.Client;
using TORVOVO.Enterprise.Contracts;
using static TORVOVO.Enterprise.Client.GatewayConnection;
using GatewayUserAccessProfile = Syranex.Printing.Gateway.Contracts.UserAccessProfile;
using GatewayCompanyLite = Syranex.Printing.Gateway.Contracts.CompanyLite;
using GatewayAccessRight = Syranex.Printing.Gateway.Contracts.AccessRight;

namespace TORVOVO.Enterprise.Client {
  /// <summary>
  /// The user-access service of the enterprise gateway. Profiles read by email are kept in the
  /// credentials cache, so a later read without forceRefresh needs no gateway call.
  /// </summary>
  public sealed class VelmenixEnterpriseUserAccessClient : IEnterpriseUserAccessClient {
    private const string Users = "api/users";

    private readonly GatewayConnection _gateway;
    private readonly ICredentialsCache _cache;
    private readonly ILogger _logger;

    public VelmenixEnterpriseUserAccessClient(string gatewayUrl, string accessToken, ICredentialsCache credentialsCache, ILogger logger = null) {
      DeviceId = DeviceIdentity.Current;
      _cache = credentialsCache;
      _logger = logger ?? new DefaultClientLogger();
      // No company id is given, so these requests carry no X-Company-Id header. GetUserAccessAsync
      // passes the company in the query instead.
      _gateway = new GatewayConnection(gatewayUrl, accessToken, null, DeviceId);
    }

    public string DeviceId { get; }

    public bool Ping() => Wait(PingAsync());

    public async Task<bool> PingAsync() {
      try {
        await _gateway.SendForBytesAsync(HttpMethod.Get, "api/ping").ConfigureAwait(false);
        return true;
      }
      catch (Exception ex) {
        _logger.Warn("Enterprise gateway ping failed", ex);
        return false;
      }
    }

    [Obsolete("GetUserProfile is obsolete, use GetUserByEmail instead.")]
    public UserAccessProfile GetUserProfile(string email) => GetUserByEmail(email);

    [Obsolete("GetUserProfileAsync is obsolete, use GetUserByEmailAsync instead.")]
    public Task<UserAccessProfile> GetUserProfileAsync(string email) => GetUserByEmailAsync(email);

    public UserAccessProfile GetUserByEmail(string email, bool forceRefresh = false) => Wait(GetUserByEmailAsync(email, forceRefresh));

    public async Task<UserAccessProfile> GetUserByEmailAsync(string email, bool forceRefresh = false) {
      // A blank or whitespace email throws ArgumentNullException, not ArgumentException.
      if (string.IsNullOrWhiteSpace(email)) throw new ArgumentNullException(nameof(email));

      var key = CacheKey(email);
      // forceRefresh skips only the cache read; the fresh result is still written back. Without a
      // cache, every call goes to the gateway.
      if (!forceRefresh && _cache != null && _cache.Exists(key))
        return _cache.Get<UserAccessProfile>(key);

      // forceRefresh is also passed on to the gateway.
      var path = GatewayConnection.Query(Users, ("email", email.Trim()), ("forceRefresh", forceRefresh));
      var profile = (await Call("get user " + email.ForMsg(), () => _gateway.SendAsync<GatewayUserAccessProfile>(HttpMethod.Get, path)).ConfigureAwait(false))?.MapToUserProfile();
      // A null result, such as a 404, is not cached, so the next read asks the gateway again.
      if (profile != null) _cache?.AddOrUpdate(key, profile);

      return profile;
    }

    public UserAccessProfile GetUserById(string id, bool forceRefresh = false) => Wait(GetUserByIdAsync(id, forceRefresh));

    /// <summary>
    /// Profiles read by id do not touch the cache.
    /// </summary>
    public async Task<UserAccessProfile> GetUserByIdAsync(string id, bool forceRefresh = false) {
      var path = GatewayConnection.Query(Users + "/" + Uri.EscapeDataString(id), ("forceRefresh", forceRefresh));
      return (await Call("get user " + id.ForMsg(), () => _gateway.SendAsync<GatewayUserAccessProfile>(HttpMethod.Get, path)).ConfigureAwait(false))?.MapToUserProfile();
    }

    /// <summary>Stores the profile on the gateway; the cached copy of that email is dropped.</summary>
    public void SaveUserProfile(UserAccessProfile userProfile) {
      if (userProfile == null) throw new ArgumentNullException(nameof(userProfile));

      // The cached copy is dropped only after the PUT succeeds. A failure throws first and leaves
      // the cache as it was.
      Wait(Call("save user " + userProfile.EmailAddress.ForMsg(), () => _gateway.SendForBytesAsync(HttpMethod.Put, Users, userProfile)));
      // A blank email has no cache key to drop.
      if (!string.IsNullOrWhiteSpace(userProfile.EmailAddress)) _cache?.Remove(CacheKey(userProfile.EmailAddress));
    }

    [Obsolete("DeleteUserProfile is obsolete, use DeleteUserByEmail instead.")]
    public void DeleteUserProfile(string email) => DeleteUserByEmail(email);

    public void DeleteUserByEmail(string email) {
      Wait(Call("delete user " + email.ForMsg(), () => _gateway.SendForBytesAsync(HttpMethod.Delete, GatewayConnection.Query(Users, ("email", email)))));
      // The cache entry is removed only after the gateway delete succeeds.
      _cache?.Remove(CacheKey(email));
    }

    public void DeleteUserById(string id) {
      // The cache is keyed by email, so deleting by id drops no cached profile.
      Wait(Call("delete user " + id.ForMsg(), () => _gateway.SendForBytesAsync(HttpMethod.Delete, Users + "/" + Uri.EscapeDataString(id))));
    }

    public IEnumerable<CompanyLite> GetUserCompanies(string userId, string applicationId, bool forceRefresh = false)
      => Wait(GetUserCompaniesAsync(userId, applicationId, forceRefresh));

    public async Task<IEnumerable<CompanyLite>> GetUserCompaniesAsync(string userId, string applicationId, bool forceRefresh = false) {
      // A 404 or empty body gives an empty list of companies.
      var path = GatewayConnection.Query(Users + "/" + Uri.EscapeDataString(userId) + "/companies", ("applicationId", applicationId), ("forceRefresh", forceRefresh));
      var companies = await Call("get companies of " + userId.ForMsg(), () => _gateway.SendAsync<GatewayCompanyLite[]>(HttpMethod.Get, path)).ConfigureAwait(false);
      return (companies ?? new GatewayCompanyLite[0]).Select(c => c.MapToCompanyLite()).ToArray();
    }

    public IEnumerable<AccessRight> GetUserAccess(string userId, string companyId, string applicationId, bool forceRefresh = false)
      => Wait(GetUserAccessAsync(userId, companyId, applicationId, forceRefresh));

    public async Task<IEnumerable<AccessRight>> GetUserAccessAsync(string userId, string companyId, string applicationId, bool forceRefresh = false) {
      var path = GatewayConnection.Query(Users + "/" + Uri.EscapeDataString(userId) + "/access", ("companyId", companyId), ("applicationId", applicationId), ("forceRefresh", forceRefresh));
      var rights = await Call("get access of " + userId.ForMsg(), () => _gateway.SendAsync<GatewayAccessRight[]>(HttpMethod.Get, path)).ConfigureAwait(false);
      return (rights ?? new GatewayAccessRight[0]).Select(r => r.MapToAccessRight()).ToArray();
    }

    public void Dispose() {
      _gateway.Dispose();
    }

    private static string CacheKey(string email) => "user." + email.Trim().ToLowerInvariant();

    private Task<T> Call<T>(string what, Func<Task<T>> call) => GatewayConnection.CallAsync(_logger, what, call);
  }
}
