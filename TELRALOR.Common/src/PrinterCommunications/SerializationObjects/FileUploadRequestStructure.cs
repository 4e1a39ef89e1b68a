/*
 * Asks for one file by FileName, with a LockFile flag; as a bool, LockFile is false when left
 * unset or when the struct is default.
 */
using System.Runtime.Serialization;

namespace TELRALOR.Common.PrinterCommunications.SerializationObjects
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
