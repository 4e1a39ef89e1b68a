/*
 * Requests one property, identified by a component and a GUID string, in the full-envelope
 * contract.
 */
using System.Runtime.Serialization;

namespace PICLSharp.PropertyStructs.Picl
{
    [DataContract]
    public struct PropertyGetRequest
    {
        public PropertyGetRequest(string component, string guid)
        {
            Component = component;
            GUID = guid;
        }

        [DataMember]
        public string Component { get; set; }

        [DataMember]
        public string GUID { get; set; }
    }
}
