/*
 * Names the single Location whose free memory is asked for, as a serializable data contract value.
 */
using System.Runtime.Serialization;

namespace TELRALOR.Common.PrinterCommunications.SerializationObjects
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
