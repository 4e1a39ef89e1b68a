/*
 * Request for the free memory at one location, in the full-envelope contract.
 */
using System.Runtime.Serialization;

namespace PICLSharp.PropertyStructs.Picl
{
    [DataContract]
    public struct GetFreeMemoryRequestStructure
    {
        public GetFreeMemoryRequestStructure(string Location)
        {
            this.Location = Location;
        }
        [DataMember]
        public string Location { get; set; }
    }
}
