/*
 * Serializable reply to a directory browse, pairing the Location that was browsed with its file
 * list and a ServiceResult string.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TELRALOR.Common.PrinterCommunications.SerializationObjects
{
    [DataContract]
    public struct DirectoryBrowseResponseStructure
    {
        public DirectoryBrowseResponseStructure(string Location, List<string> DirectoryFiles, string ServiceResult)
        {
            this.Location = Location;
            // Stores the list reference passed in rather than a copy, and a null list stays null.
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
