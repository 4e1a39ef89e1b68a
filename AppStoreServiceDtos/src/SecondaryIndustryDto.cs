/*
 * Carries a secondary industry's id, name, headings, language and image URL, alongside the
 * localized description.
 */
using System.Runtime.Serialization;

namespace AppStoreServiceDtos
{
    public class SecondaryIndustryDto
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Localized Description of the Industry according to language field
        /// </summary>
        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string Heading { get; set; }

        [DataMember]
        public string SecondaryHeading { get; set; }

        [DataMember]
        public string Language { get; set; }

        [DataMember]
        public string ImageUrl { get; set; }
    }
}
