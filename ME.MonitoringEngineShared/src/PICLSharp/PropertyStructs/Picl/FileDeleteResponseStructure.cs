/*
 * Answer to a file delete: the file name and a result string.
 */
using System.Runtime.Serialization;

namespace PICLSharp.PropertyStructs.Picl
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
