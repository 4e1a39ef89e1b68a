// Stand-in for Syranex.Gateway.Client.GatewayHttpRequestException (gateway client library, not
// available): a gateway call that answered with an HTTP error, with the request and response text.
using System;
using System.Net;
using System.Net.Http;

namespace Syranex.Gateway.Client
{
    public class GatewayHttpRequestException : HttpRequestException
    {
        public GatewayHttpRequestException(HttpStatusCode statusCode, string reasonPhrase, string requestMessage, string responseMessage, string stringContent)
            : base(string.Format("{0} ({1})", (int)statusCode, reasonPhrase))
        {
            StatusCode = statusCode;
            ReasonPhrase = reasonPhrase;
            RequestMessage = requestMessage;
            ResponseMessage = responseMessage;
            StringContent = stringContent;
        }

        public HttpStatusCode StatusCode { get; }
        public string ReasonPhrase { get; }
        public string RequestMessage { get; }
        public string ResponseMessage { get; }
        public string StringContent { get; }
    }
}
