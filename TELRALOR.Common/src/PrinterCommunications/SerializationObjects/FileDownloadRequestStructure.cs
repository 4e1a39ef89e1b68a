/*
 * Describes a file to be downloaded by its Name and Location, its FileSize as a long, and a Hash
 * string with a HashType naming how that hash is made.
 */
using System.Runtime.Serialization;

namespace TELRALOR.Common.PrinterCommunications.SerializationObjects
{
    [DataContract]
    public struct FileDownloadRequestStructure
    {
        /// <summary>
        /// Each member is set from the matching argument with no checks, so a negative FileSize or
        /// a null Hash passes through unchanged.
        /// </summary>
        public FileDownloadRequestStructure(string Name, string Location, long FileSize, string HashType, string Hash)
        {
            this.Name = Name;
            this.Location = Location;
            this.FileSize = FileSize;
            this.HashType = HashType;
            this.Hash = Hash;
        }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Location { get; set; }
        [DataMember]
        public long FileSize { get; set; }
        [DataMember]
        public string HashType { get; set; }
        [DataMember]
        public string Hash { get; set; }
    }
}
