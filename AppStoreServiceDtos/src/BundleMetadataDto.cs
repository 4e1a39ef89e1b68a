/*
 * Wraps a bundle's images in a data contract.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AppStoreServiceDtos
{
    [DataContract]
    public class BundleMetadataDto
    {
        [DataMember]
        public List<ImageDto> Images { get; set; }

        /// <summary>
        /// Starts with an empty list so callers can add images without a null check.
        /// </summary>
        public BundleMetadataDto()
        {
            Images = new List<ImageDto>();
        }
    }
}
