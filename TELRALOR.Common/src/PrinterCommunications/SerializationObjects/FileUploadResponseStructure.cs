/*
 * Serializable reply to an upload request, giving the file's name, its size, a hash with its hash
 * type, and a ServiceResult string.
 */
using System.Runtime.Serialization;

namespace TELRALOR.Common.PrinterCommunications.SerializationObjects
{
    [DataContract]
    public struct FileUploadResponseStructure
    {
        public FileUploadResponseStructure(string FileName, uint FileSize, string HashType, string Hash, string ServiceResult)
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
        /// FileSize is a uint, so it holds 0 to 4,294,967,295 and cannot carry a negative value,
        /// unlike the long used in download requests.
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
