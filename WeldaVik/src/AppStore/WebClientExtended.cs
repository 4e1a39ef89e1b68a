using System;
using System.ComponentModel;
using System.Net;

namespace TORVOVO.Shell
{
    /// <summary>
    /// A WebClient with a request timeout, that tells when a download ended without error before
    /// all the bytes the server announced had come (IsConnectionDropped).
    /// </summary>
    public class WebClientExtended : WebClient
    {
        private long _bytesReceived;
        private long _totalBytesToReceive = -1;

        /// <summary>Request and read timeout in milliseconds.</summary>
        public int Timeout { get; set; } = 100000;

        public bool IsConnectionDropped { get; private set; }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            if (request != null)
            {
                request.Timeout = Timeout;
                var httpRequest = request as HttpWebRequest;
                if (httpRequest != null)
                {
                    httpRequest.ReadWriteTimeout = Timeout;
                }
            }
            return request;
        }

        protected override void OnDownloadProgressChanged(DownloadProgressChangedEventArgs e)
        {
            _bytesReceived = e.BytesReceived;
            _totalBytesToReceive = e.TotalBytesToReceive;
            base.OnDownloadProgressChanged(e);
        }

        protected override void OnDownloadFileCompleted(AsyncCompletedEventArgs e)
        {
            SetConnectionDropped(e);
            base.OnDownloadFileCompleted(e);
        }

        protected override void OnDownloadDataCompleted(DownloadDataCompletedEventArgs e)
        {
            SetConnectionDropped(e);
            base.OnDownloadDataCompleted(e);
        }

        private void SetConnectionDropped(AsyncCompletedEventArgs e)
        {
            IsConnectionDropped = !e.Cancelled && e.Error == null && _totalBytesToReceive > 0 && _bytesReceived < _totalBytesToReceive;
        }
    }
}
