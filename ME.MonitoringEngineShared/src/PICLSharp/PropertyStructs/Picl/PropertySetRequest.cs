using System.Runtime.Serialization;

namespace PICLSharp.PropertyStructs.Picl
{
    /// <summary>
    /// Sets one property to a string value. The property is identified by a component and a GUID,
    /// as in PropertyGetRequest.
    /// </summary>
    [DataContract]
    public struct PropertySetRequest
    {
        public PropertySetRequest(string Component, string GUID, string Value)
        {
            this.Component = Component;

            this.GUID = GUID;
            this.Value = Value;
        }

        [DataMember]
        public string Component { get; set; }

        [DataMember]
        public string GUID { get; set; }

        [DataMember]
        public string Value { get; set; }
    }
}
