/*
 * Lite-envelope request to transfer a file of a given size to a location.
 */
using System.Runtime.Serialization;

namespace PICLSharp.PropertyStructs.PiclLite
{
    [DataContract]
    public struct FileTransferRequest
    {
        public FileTransferRequest(int FileSize, string Location)
        {
            this.FileSize = FileSize;
            this.Location = Location;
        }

        /// <summary>
        /// Order = 0 and Order = 1 place FileSize before Location in the JSON, whatever their
        /// declaration order.
        /// </summary>
        [DataMember(Order = 0)]
        public int FileSize { get; set; }
        [DataMember(Order = 1)]
        public string Location { get; set; }
    
    }
}
