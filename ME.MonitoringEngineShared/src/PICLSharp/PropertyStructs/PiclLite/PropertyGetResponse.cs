/*
 * One property value in the lite contract. The property is identified by ID and carries a Value
 * and a Status. The status strings defined here match those of the full-envelope
 * PropertyGetResponse.
 */
using System.Runtime.Serialization;

namespace PICLSharp.PropertyStructs.PiclLite
{
    [DataContract]
    public struct PropertyGetResponse
    {
        public const string Successful = "Successful";
        public const string PropertyNotFound = "Property Not Found";
        public const string PropertyNoLongerAvailable = "Property No Longer Available";

        [DataMember]
        public string ID { get; set; }

        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public string Status { get; set; }
    }
}
