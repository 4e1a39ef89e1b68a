/*
 * Asks to set one property, named by Component and GUID, to a Value that is sent as a string.
 */
using System.Runtime.Serialization;

namespace TELRALOR.Common.PrinterCommunications.SerializationObjects
{
    [DataContract]
    public struct PropertySetRequest
    {
        /// <summary>
        /// Fills all three members from its arguments with no checks, so a null Value is kept as
        /// null.
        /// </summary>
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
