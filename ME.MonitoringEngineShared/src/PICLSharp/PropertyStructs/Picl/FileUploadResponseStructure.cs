/*
 * Answer to a file upload: the file name, its size, a hash with its type name, and a service
 * result string.
 */
using System.Runtime.Serialization;

namespace PICLSharp.PropertyStructs.Picl
{
    [DataContract]
    public struct FileUploadResponseStructure
    {
        public FileUploadResponseStructure(string FileName,
                                           uint FileSize,
                                           string HashType,
                                           string Hash,
                                           string ServiceResult)
        {
            this.FileName = FileName;
            this.FileSize = FileSize;
            this.HashType = HashType;
            this.Hash = Hash;
            this.ServiceResult = ServiceResult;
        }

        [DataMember]
        public string FileName { get; set; }

        /// <summary>
        /// The size is a uint here, while FileDownloadRequestStructure uses a long. Values must be
        /// non-negative and fit in 32 bits.
        /// </summary>
        [DataMember]
        public uint FileSize { get; set; }

        [DataMember]
        public string HashType { get; set; }

        [DataMember]
        public string Hash { get; set; }

        [DataMember]
        public string ServiceResult { get; set; }
    }
}
