/*
 * Serializable reply to a download that repeats Name and Location with a Result string; like the
 * free-memory reply, its status member is named Result rather than ServiceResult, which changes
 * its key in the serialized form.
 */
using System.Runtime.Serialization;

namespace TELRALOR.Common.PrinterCommunications.SerializationObjects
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
