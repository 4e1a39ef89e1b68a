/*
 * Request to delete one file, named by FileName.
 */
using System.Runtime.Serialization;

namespace PICLSharp.PropertyStructs.Picl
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
