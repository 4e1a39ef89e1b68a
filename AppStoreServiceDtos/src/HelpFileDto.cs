/*
 * Ties a help file's name and raw bytes to a product by its numeric id.
 */
using System.Runtime.Serialization;

namespace AppStoreServiceDtos
{
    [DataContract]
    public class HelpFileDto
    {
        [DataMember]
        public int ProductId { get; set; }

        [DataMember]
        public string HelpFileName { get; set; }

        [DataMember]
        public byte[] Content { get; set; }
    }
}
