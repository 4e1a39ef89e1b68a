/*
 * Answer to a directory browse: the location that was browsed, the file names found there, and a
 * result string.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PICLSharp.PropertyStructs.Picl
{
    [DataContract]
    public struct DirectoryBrowseResponseStructure
    {
        public DirectoryBrowseResponseStructure(string Location, List <string> DirectoryFiles, string ServiceResult)
        {
            this.Location = Location;
            this.DirectoryFiles = DirectoryFiles;
            this.ServiceResult = ServiceResult;
        }

        [DataMember]
        public string Location { get; set; }
        [DataMember]
        public List<string> DirectoryFiles { get; set; }

        [DataMember]
        public string ServiceResult { get; set; }
    }
}
