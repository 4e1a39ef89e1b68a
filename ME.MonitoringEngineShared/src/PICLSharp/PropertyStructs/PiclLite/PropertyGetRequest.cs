/*
 * Lite-envelope request for one property, identified by a single ID string.
 */
using System.Runtime.Serialization;

namespace PICLSharp.PropertyStructs.PiclLite
{
    [DataContract]
    public struct PropertyGetRequest
    {
        public PropertyGetRequest(string ID)
        {
            this.ID = ID;
        }

        [DataMember]
        public string ID { get; set; }
    }
}
