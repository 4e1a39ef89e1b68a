/*
 * Adds the owning layout pack's id and a file name to the base image contract.
 */
using System.Runtime.Serialization;

namespace AppStoreServiceDtos
{
    [DataContract]
    public class LayoutPackThumbnailDto : BaseAppCenterImageDto
    {
        [DataMember]
        public int LayoutPackId { get; set; }

        [DataMember]
        public string ThumbnailFileName { get; set; }
    }
}
