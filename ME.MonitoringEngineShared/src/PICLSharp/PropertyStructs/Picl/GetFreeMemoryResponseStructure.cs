/*
 * Answer to a free-memory request in the full-envelope contract: the location, the free byte count
 * as a long, and a result string.
 */
using System.Runtime.Serialization;

namespace PICLSharp.PropertyStructs.Picl
{
    [DataContract]
    public struct GetFreeMemoryResponseStructure
    {
        public GetFreeMemoryResponseStructure(string Location, long FreeMemoryBytes, string Result)
        {
            this.Location = Location;
            this.FreeMemoryBytes = FreeMemoryBytes;
            this.Result = Result;
        }

        [DataMember]
        public string Location { get; set; }
        [DataMember]
        public long FreeMemoryBytes { get; set; }
        [DataMember]
        public string Result { get; set; }
    }
}
