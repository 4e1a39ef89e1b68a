using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Syranex.Gateway.Client;

namespace TORVOVO.Enterprise.Client {
  /// <summary>
  /// JSON over HTTP to the enterprise gateway: every request carries the bearer token, the device
  /// id and, when given, the company id. A non-success answer throws GatewayHttpRequestException;
  /// 404 reads as null.
  /// </summary>
  internal sealed class GatewayConnection : IDisposable {
    internal const string DeviceIdHeader = "X-Device-Id";
    internal const string CompanyIdHeader = "X-Company-Id";

    private readonly HttpClient _http;

    internal GatewayConnection(string gatewayUrl, string accessToken, string companyId, string deviceId) {
      if (string.IsNullOrWhiteSpace(gatewayUrl))
        throw new ArgumentNullException(nameof(gatewayUrl));

      _http = new HttpClient { BaseAddress = new Uri(gatewayUrl.TrimEnd('/') + "/") };
      if (!string.IsNullOrWhiteSpace(accessToken))
        _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
      // The device id is always sent; the bearer token and company id only when non-blank.
      _http.DefaultRequestHeaders.Add(DeviceIdHeader, deviceId);
      if (!string.IsNullOrWhiteSpace(companyId))
        _http.DefaultRequestHeaders.Add(CompanyIdHeader, companyId);
    }

    /// <summary>
    /// Runs a gateway call; a gateway error is logged and thrown as the client exception.
    /// </summary>
    internal static async Task<T> CallAsync<T>(TORVOVO.Enterprise.Contracts.ILogger logger, string what, Func<Task<T>> call) {
      try {
        // Every await here uses ConfigureAwait(false). That lets Wait block a thread that has a
        // synchronization context without waiting on that context.
        return await call().ConfigureAwait(false);
      }
      catch (GatewayHttpRequestException ex) {
        var message = "Enterprise gateway could not " + what;
        logger.Error(message, ex);
        // Only GatewayHttpRequestException is logged and mapped. Network, timeout and JSON
        // exceptions pass through unchanged.
        throw ex.MapToException(message);
      }
    }

    /// <summary>The clients' synchronous members wait on their asynchronous forms.</summary>
    internal static T Wait<T>(Task<T> task) => task.ConfigureAwait(false).GetAwaiter().GetResult();

    internal static void Wait(Task task) => task.ConfigureAwait(false).GetAwaiter().GetResult();

    internal static string Query(string path, params (string Name, object Value)[] parameters) {
      // Parameters with a null value are dropped. Values are written with invariant culture and
      // escaped; names are not escaped. For example, ("page", 2), ("size", null) on "api/labels"
      // gives "api/labels?page=2", and true is written as "True".
      var pairs = parameters.Where(p => p.Value != null)
        .Select(p => p.Name + "=" + Uri.EscapeDataString(Convert.ToString(p.Value, System.Globalization.CultureInfo.InvariantCulture)));
      var query = string.Join("&", pairs);
      return query.Length == 0 ? path : path + "?" + query;
    }

    internal async Task<T> SendAsync<T>(HttpMethod method, string path, object body = null) {
      var bytes = await SendForBytesAsync(method, path, body).ConfigureAwait(false);
      // A 404 or an empty body gives default(T): null for reference types, 0 for long.
      if (bytes == null || bytes.Length == 0) return default(T);
      return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(bytes));
    }

    internal async Task<byte[]> SendForBytesAsync(HttpMethod method, string path, object body = null) {
      using (var request = new HttpRequestMessage(method, path)) {
        if (body != null)
          request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

        using (var response = await _http.SendAsync(request).ConfigureAwait(false)) {
          // A 404 is checked before the success test, so a missing resource is not an error.
          if (response.StatusCode == System.Net.HttpStatusCode.NotFound) return null;
          if (!response.IsSuccessStatusCode) {
            var content = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            throw new GatewayHttpRequestException(response.StatusCode, response.ReasonPhrase, request.ToString(), response.ToString(), content);
          }
          return response.Content == null ? null : await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
        }
      }
    }

    public void Dispose() {
      _http.Dispose();
    }
  }
}
