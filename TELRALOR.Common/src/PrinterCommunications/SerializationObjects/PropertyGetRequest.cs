/*
 * Identifies one property by Component and GUID; with no constructor, both start null until set.
 */
using System.Runtime.Serialization;

namespace TELRALOR.Common.PrinterCommunications.SerializationObjects
{
    [DataContract]
    public struct PropertyGetRequest
    {
        [DataMember]
        public string Component { get; set; }
        [DataMember]
        public string GUID { get; set; }
    }
}
