/*
 * Carries one product's release notes: the product id, the notes file name and the file's raw
 * bytes.
 */
using System.Runtime.Serialization;

namespace AppStoreServiceDtos.DTO
{
    [DataContract]
    public class ReleaseNotesDto
    {
        [DataMember]
        public int ProductId { get; set; }

        [DataMember]
        public string ReleaseNotesFileName { get; set; }

        [DataMember]
        public byte[] Content { get; set; }
    }
}
