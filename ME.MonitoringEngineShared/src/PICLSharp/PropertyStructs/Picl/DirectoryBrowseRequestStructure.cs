/*
 * Request to list the files at one location.
 */
using System.Runtime.Serialization;

namespace PICLSharp.PropertyStructs.Picl
{
    [DataContract]
    public struct DirectoryBrowseRequestStructure
    {
        public DirectoryBrowseRequestStructure(string Location)
        {
            this.Location = Location;
        }
        [DataMember]
        public string Location { get; set; }
    }
}
