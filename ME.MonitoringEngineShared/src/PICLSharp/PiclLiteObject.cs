/*
 * The lighter data-contract message envelope. It carries property get, set and subscribe requests,
 * property responses, a disconnect flag, a file transfer request and response, and a free-memory
 * query. It is framed and parsed through the PiclObjectHelper base class. Every member has
 * EmitDefaultValue = false, so null lists and false flags are left out of the JSON, and a message
 * holds only the parts that were set.
 */
using PICLSharp.PropertyStructs.PiclLite;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PICLSharp
{
    [DataContract]
    public class PiclLiteObject: PiclObjectHelper, IPiclObject
    {
        /// <summary>
        /// A false value is not written. When such a message is read back, this flag is false and
        /// any omitted list is null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool GetAllProperties { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<PropertyGetRequest> PropertyGetRequests { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<PropertySetRequest> PropertySetRequests { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<PropertyGetRequest> PropertySubscribeRequests { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<PropertyGetResponse> PropertyGetResponses { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool SubscribeAllCurrentAndNewProperties { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool Disconnect { get; set; }

        /// <summary>
        /// The PiclLite structs identify properties by a single ID and transfer files with a size
        /// and a location, unlike the structs used by PiclObject.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public FileTransferRequest  FileTransferRequest { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public FileTransferResponse  FileTransferResponse { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public GetFreeMemoryRequestStructure GetFreeMemoryRequest { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public GetFreeMemoryResponseStructure GetFreeMemoryResponse { get; set; }
    }
}
