/*
 * Serializable reply to a file delete, echoing the FileName with a ServiceResult string; both are
 * free text, and the struct checks neither of them.
 */
using System.Runtime.Serialization;

namespace TELRALOR.Common.PrinterCommunications.SerializationObjects
{
    [DataContract]
    public struct FileDeleteResponseStructure
    {
        public FileDeleteResponseStructure(string FileName, string ServiceResult)
        {
            this.FileName = FileName;
            this.ServiceResult = ServiceResult;
        }
        [DataMember]
        public string FileName { get; set; }
        [DataMember]
        public string ServiceResult { get; set; }
    }
}
