/*
 * The full data-contract message envelope. It carries property get, set and subscribe requests and
 * responses, file upload and download, free memory, directory browsing and file deletion. Each
 * operation is a request and response pair of structs from PropertyStructs.Picl, where a property
 * is named by a Component and a GUID. It is framed into bytes and parsed back through the
 * PiclObjectHelper base class. Every member has EmitDefaultValue = false, so null lists and false
 * flags do not appear in the JSON.
 */
using PICLSharp.PropertyStructs.Picl;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PICLSharp
{
    [DataContract]
    public class PiclObject: PiclObjectHelper, IPiclObject
    {
        public PiclObject()
        {
            List<PropertyGetRequest> PropertyGetRequests = new List<PropertyGetRequest>();
            List<PropertySetRequest> PropertyRequests = new List<PropertySetRequest>();
        }

        /// <summary>
        /// Members with default values are left out of the JSON. When reading, a member absent from
        /// the JSON keeps its default value: false for a flag, null for a list.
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

        #region FileUpload
        /// <summary>
        /// The upload pair names a file to fetch from the device. The matching response carries its
        /// size and hash.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public FileUploadRequestStructure FileUploadRequest { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public FileUploadResponseStructure FileUploadResponse { get; set; }
        #endregion

        #region File_Download
        /// <summary>
        /// The download pair sends a file to a location, with its size and hash so the result can
        /// be checked.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public FileDownloadRequestStructure FileDownloadRequest { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public FileDownloadResponseStructure FileDownloadResponse { get; set; }
        #endregion

        #region Common Get Free Memory
        [DataMember(EmitDefaultValue = false)]
        public GetFreeMemoryRequestStructure GetFreeMemoryRequest { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public GetFreeMemoryResponseStructure GetFreeMemoryResponse { get; set; }
        #endregion

        #region Common Directory Browse
        /// <summary>
        /// A browse request names a location. The response lists the file names found there along
        /// with a result string.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public DirectoryBrowseRequestStructure DirectoryBrowseRequest { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DirectoryBrowseResponseStructure DirectoryBrowseResponse { get; set; }
        #endregion

        #region Common File Delete
        [DataMember(EmitDefaultValue = false)]
        public FileDeleteRequestStructure FileDeleteRequest { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public FileDeleteResponseStructure FileDeleteResponse { get; set; }
        #endregion

    }
}
