/*
 * Serves as the base data contract for images, holding an id and the raw image bytes.
 */
using System.Runtime.Serialization;

namespace AppStoreServiceDtos
{
    [DataContract]
    public class BaseAppCenterImageDto
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public byte[] Content { get; set; }
    }
}
