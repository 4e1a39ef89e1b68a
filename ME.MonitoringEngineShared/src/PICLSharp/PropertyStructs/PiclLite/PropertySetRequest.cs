/*
 * Lite-envelope request that sets the property with the given ID to a string value.
 */
using System.Runtime.Serialization;
namespace PICLSharp.PropertyStructs.PiclLite
{
    [DataContract]
    public struct PropertySetRequest
    {
        public PropertySetRequest(string ID, string Value)
        {
            this.ID = ID;
            this.Value = Value;
        }

        [DataMember]
        public string ID { get; set; }

        [DataMember]
        public string Value { get; set; }
    }
}
