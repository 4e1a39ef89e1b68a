/*
 * Carries the display details of one app inside a bundle as a data contract: image URL, localized
 * name, localized description and category.
 */
using System.Runtime.Serialization;

namespace AppStoreServiceDtos
{
    [DataContract]
    public class AppDetailsDto
    {
        [DataMember]
        public string AppImageUrl { get; set; }

        [DataMember]
        public string LocalizedAppName { get; set; }

        [DataMember]
        public string LocalizedAppDescription { get; set; }

        [DataMember]
        public string Category { get; set; }
    }
}
