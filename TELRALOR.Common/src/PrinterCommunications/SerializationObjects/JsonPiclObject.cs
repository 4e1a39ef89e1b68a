/*
 * Acts as one envelope message that can carry any mix of property get, set and subscribe requests,
 * property replies, a disconnect flag, and file, directory and free-memory requests or replies.
 * Every member has EmitDefaultValue = false, so members left at their defaults are not written,
 * and a reader sees a missing member at its default. Unlike the structs it holds, this is a class,
 * so an instance is shared by reference.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TELRALOR.Common.PrinterCommunications.SerializationObjects
{
    [DataContract]
    public class JsonPiclObject
    {
        /// <summary>
        /// False is the default here, so a false value is never written, and a reader cannot tell
        /// false from absent.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool GetAllProperties { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public List<PropertyGetRequest> PropertyGetRequests { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public List<PropertySetRequest> PropertySetRequests { get; set; }

        /// <summary>
        /// Reuses PropertyGetRequest, so a subscription names a property the same way a get does,
        /// by Component and GUID.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public List<PropertyGetRequest> PropertySubscribeRequests { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public List<PropertyGetResponse> PropertyGetResponses { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool SubscribeAllCurrentAndNewProperties { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool Disconnect { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public FileDownloadRequestStructure FileDownloadRequest { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public FileDownloadResponseStructure FileDownloadResponse { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public GetFreeMemoryRequestStructure GetFreeMemoryRequest { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public GetFreeMemoryResponseStructure GetFreeMemoryResponse { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public DirectoryBrowseRequestStructure DirectoryBrowseRequest { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public DirectoryBrowseResponseStructure DirectoryBrowseResponse { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public FileUploadRequestStructure FileUploadRequest { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public FileUploadResponseStructure FileUploadResponse { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public FileDeleteRequestStructure FileDeleteRequest { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public FileDeleteResponseStructure FileDeleteResponse { get; set; }
    }
}
