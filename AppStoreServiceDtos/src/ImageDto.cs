/*
 * Extends the base image contract with content linkage, identifier, name, description, language
 * and a URL.
 */
using System.Runtime.Serialization;

namespace AppStoreServiceDtos
{
    [DataContract]
    public class ImageDto : BaseAppCenterImageDto
    {
        /// <summary>
        /// In the serialized form this member is named "ProductId", so a payload with ProductId 42
        /// fills ContentId with 42.
        /// </summary>
        [DataMember(Name = "ProductId")]
        public int ContentId { get; set; }

        [DataMember]
        public string ImageId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string Language { get; set; }

        [DataMember]
        public string ImageUrl { get; set; }
    }
}
