/*
 * Request that sends a file: its name, the target location, its size in bytes as a long, and a
 * hash together with the name of the hash type used.
 */
using System.Runtime.Serialization;

namespace PICLSharp.PropertyStructs.Picl
{
    [DataContract]
    public struct FileDownloadRequestStructure
    {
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
