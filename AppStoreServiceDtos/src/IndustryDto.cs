/*
 * Describes an industry with a name, language, description, image URL and optional sort order,
 * plus the secondary industries used to filter applications per industry.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace AppStoreServiceDtos
{
    [DataContract]
   public class IndustryDto
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Language { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string ImageUrl { get; set; }

        // For receiving
        [DataMember]
        public int? Sort { get; set; }

        [DataMember]
        public List<SecondaryIndustryDto> SecondaryIndustries { get; set; } // Used for filtering applications for each industry

        public IndustryDto()
        {
            // Starting with an empty list lets callers add secondary industries without a null
            // check, but serializers that skip constructors can still leave it null.
            SecondaryIndustries = new List<SecondaryIndustryDto>();
        }
    }
}
