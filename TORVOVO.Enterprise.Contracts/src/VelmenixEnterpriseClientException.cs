/*
 * Exception carrying the details of a failed request: a status code, a reason phrase, the request
 * and response messages, and the raw string content. The three ordinary constructors leave
 * StatusCode at 0 and the text properties null, so callers set them afterwards. Binary
 * serialization round-trips all five values. GetObjectData writes them under fixed keys after the
 * base data, and the serialization constructor reads them back under the same keys. ToString adds
 * each value on its own line after the base exception text.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using JetBrains.Annotations;

namespace TORVOVO.Enterprise.Contracts 
{
    [PublicAPI, Serializable]
    public sealed class VelmenixEnterpriseClientException : Exception, ISerializable
    {
        public VelmenixEnterpriseClientException()
        {
            StatusCode = 0;
        }

        public VelmenixEnterpriseClientException(string message) : base(message)
        {
            StatusCode = 0;
        }

        public VelmenixEnterpriseClientException(string message, Exception inner) : base (message, inner)
        {            
            StatusCode = 0;
        }

        /// <summary>
        /// This runs during deserialization; SerializationInfo throws a SerializationException if
        /// any of the five keys is missing from the stored data.
        /// </summary>
        public VelmenixEnterpriseClientException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            StatusCode = info.GetInt32(StatusCodeProp);
            ReasonPhrase = (string)info.GetValue(ReasonPhraseProp, typeof(string));
            RequestMessage = (string)info.GetValue(RequestMessageProp, typeof(string));
            ResponseMessage = (string) info.GetValue(ResponseMessageProp, typeof(string));
            StringContent = (string)info.GetValue(StringContentProp, typeof(string));           
        }

        #region properties

        public int StatusCode { get; set; }

        public string ReasonPhrase { get; set; }

        public string RequestMessage { get; set; }

        public string ResponseMessage { get; set; }

        public string StringContent { get; set; }

        #endregion

        #region overrides

        public override string ToString()
        {
            var sb = new StringBuilder();
            // The base text, with type, message and stack trace, comes first; the five details
            // follow it.
            sb.Append(base.ToString() ?? "");
            sb.AppendLine();
            sb.Append(string.Format("StatusCode: {0} ({1})", StatusCode, StatusCode));
            sb.AppendLine();
            // Null, empty and whitespace-only values all print as NULL, so a blank reason phrase
            // cannot be told apart from a missing one.
            if(!string.IsNullOrWhiteSpace(ReasonPhrase)) sb.Append("ReasonPhrase: " + ReasonPhrase);
            else sb.Append("ReasonPhrase: NULL");
            sb.AppendLine();
            if (!string.IsNullOrWhiteSpace(RequestMessage)) sb.Append("RequestMessage: " + RequestMessage);
            else sb.Append("RequestMessage: NULL");
            sb.AppendLine();
            if (!string.IsNullOrWhiteSpace(ResponseMessage)) sb.Append("ResponseMessage: " + ResponseMessage);
            else sb.Append("ResponseMessage: NULL");
            sb.AppendLine();           
            if (!string.IsNullOrWhiteSpace(StringContent)) sb.Append("StringContent: " + StringContent);
            else sb.Append("StringContent: NULL");
            sb.AppendLine();
            return sb.ToString();
        }

        /// <summary>
        /// The base call stores the message, inner exception and stack trace; the extra values go
        /// in under the same keys the deserializing constructor reads.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(StatusCodeProp, StatusCode);
            info.AddValue(ReasonPhraseProp, ReasonPhrase, typeof(string));
            info.AddValue(RequestMessageProp, RequestMessage, typeof(string));
            info.AddValue(ResponseMessageProp, ResponseMessage, typeof(string));
            info.AddValue(StringContentProp, StringContent, typeof(string));
        }

        #endregion
        #region fields

        /// <summary>
        /// These are the serialization key names, shared by writer and reader; renaming one means
        /// data stored under the old key can no longer be read.
        /// </summary>
        private const string StatusCodeProp = "StatusCodeProp";
        private const string ReasonPhraseProp = "ReasonPhraseProp";
        private const string RequestMessageProp = "RequestMessageProp";
        private const string ResponseMessageProp = "ResponseMessageProp";
        private const string StringContentProp = "StringContentProp";

        #endregion
    }
}
