/*
 * Answer to a file download: the file's name and location and a result string.
 */
using System.Runtime.Serialization;

namespace PICLSharp.PropertyStructs.Picl
{
    [DataContract]
    public struct FileDownloadResponseStructure
    {
        public FileDownloadResponseStructure(string Name, string Location, string Result)
        {
            this.Name = Name;
            this.Location = Location;
            this.Result = Result;
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Location { get; set; }

        [DataMember]
        public string Result { get; set; }
    }
}
