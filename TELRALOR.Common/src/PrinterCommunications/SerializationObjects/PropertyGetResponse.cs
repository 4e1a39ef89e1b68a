/*
 * Serializable reply for one property, carrying its identity, display strings for component, group
 * and name, its Value as text, and a Status string.
 */
using System.Runtime.Serialization;

namespace TELRALOR.Common.PrinterCommunications.SerializationObjects
{
    [DataContract]
    public struct PropertyGetResponse
    {
        /// <summary>
        /// These are three plain string constants; nothing in this struct limits Status to them, so
        /// comparisons against Status must be by exact string value.
        /// </summary>
        public const string Successful = "Successful";
        public const string PropertyNotFound = "Property Not Found";
        public const string PropertyNoLongerAvailable = "Property No Longer Available";

        [DataMember]
        public string Component { get; set; }
        [DataMember]
        public string ComponentString { get; set; }
        [DataMember]
        public string GUID { get; set; }
        [DataMember]
        public string GroupString { get; set; }
        [DataMember]
        public string NameString { get; set; }
        [DataMember]
        public string Value { get; set; }
        [DataMember]
        public string Status { get; set; }
    }
}
