/*
 * Request to upload a named file. LockFile is serialized as a plain boolean flag.
 */
using System.Runtime.Serialization;

namespace PICLSharp.PropertyStructs.Picl
{
    [DataContract]
    public struct FileUploadRequestStructure
    {
        public FileUploadRequestStructure(string FileName, bool LockFile)
        {
            this.FileName = FileName;
            this.LockFile = LockFile;
        }
        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public bool LockFile { get; set; }
    }
}
