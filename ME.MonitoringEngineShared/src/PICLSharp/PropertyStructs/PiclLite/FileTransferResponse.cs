/*
 * Lite-envelope answer to a file transfer: the location and a result string.
 */
using System.Runtime.Serialization;

namespace PICLSharp.PropertyStructs.PiclLite
{
    [DataContract]
    public struct FileTransferResponse
    {
        public FileTransferResponse(string Location, string Result)
        {
            this.Location = Location;
            this.Result = Result;
        }

        [DataMember]
        public string Location { get; set; }

        [DataMember]
        public string Result { get; set; }
    }
}
