using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace TORVOVO.Shell
{
    /// <summary>
    /// Tells whether a host answers. A URL is asked over HTTP (any answer counts, an error status
    /// too); a bare host name is pinged.
    /// </summary>
    public static class PingHelper
    {
        private const int DefaultTimeoutMilliseconds = 5000;

        public static bool PingHost(string hostOrUrl, int timeoutMilliseconds = DefaultTimeoutMilliseconds)
        {
            if (string.IsNullOrWhiteSpace(hostOrUrl))
            {
                return false;
            }

            Uri uri;
            if (Uri.TryCreate(hostOrUrl, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                return RequestUrl(uri, timeoutMilliseconds);
            }

            try
            {
                using (var ping = new Ping())
                {
                    return ping.Send(hostOrUrl, timeoutMilliseconds).Status == IPStatus.Success;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static Task<bool> PingHostAsync(string hostOrUrl, int timeoutMilliseconds = DefaultTimeoutMilliseconds)
        {
            return Task.Run(() => PingHost(hostOrUrl, timeoutMilliseconds));
        }

        private static bool RequestUrl(Uri uri, int timeoutMilliseconds)
        {
            try
            {
                var request = WebRequest.CreateHttp(uri);
                request.Method = "HEAD";
                request.Timeout = timeoutMilliseconds;
                using (request.GetResponse())
                {
                    return true;
                }
            }
            catch (WebException ex) when (ex.Response != null)
            {
                ex.Response.Dispose();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
