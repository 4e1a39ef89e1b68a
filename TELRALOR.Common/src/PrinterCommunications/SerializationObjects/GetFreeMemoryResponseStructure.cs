/*
 * Serializable reply giving FreeMemoryBytes for a Location as a long, together with a Result
 * string.
 */
using System.Runtime.Serialization;

namespace TELRALOR.Common.PrinterCommunications.SerializationObjects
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
        /// <summary>
        /// FreeMemoryBytes is 0 in a default instance, so a zero alone does not tell an unset reply
        /// from one that reported no free memory.
        /// </summary>
        [DataMember]
        public long FreeMemoryBytes { get; set; }
        [DataMember]
        public string Result { get; set; }
    }
}
