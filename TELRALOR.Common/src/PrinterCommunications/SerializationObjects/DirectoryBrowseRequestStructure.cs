/*
 * Carries the single Location string of a directory-browse request as a serializable data contract
 * value.
 */
using System.Runtime.Serialization;

namespace TELRALOR.Common.PrinterCommunications.SerializationObjects
{
    [DataContract]
    public struct DirectoryBrowseRequestStructure
    {
        public DirectoryBrowseRequestStructure(string Location)
        {
            this.Location = Location;
        }
        [DataMember]
        public string Location { get; set; }
    }
}
