/*
 * Wraps the one FileName string of a delete request so it can travel as a serialized data contract
 * value.
 */
using System.Runtime.Serialization;

namespace TELRALOR.Common.PrinterCommunications.SerializationObjects
{
    [DataContract]
    public struct FileDeleteRequestStructure
    {
        public FileDeleteRequestStructure(string FileName)
        {
            this.FileName = FileName;
        }
        [DataMember]
        public string FileName { get; set; }
    }
}
