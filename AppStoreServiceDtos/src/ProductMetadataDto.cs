/*
 * Groups a product's regions, regulations, category, industries and images into one data contract.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AppStoreServiceDtos
{
    [DataContract]
    public class ProductMetadataDto
    {
        [DataMember]
        public List<RegionDto> Regions { get; set; }

        [DataMember]
        public List<RegulationDto> Regulations { get; set; }

        [DataMember]
        public CategoryDto Category { get; set; }

        [DataMember]
        public List<IndustryDto> Industries { get; set; }

        [DataMember]
        public List<ImageDto> Images { get; set; }

        /// <summary>
        /// Only Regions, Regulations and Industries start as empty lists. Images and Category stay
        /// null on a new instance until assigned.
        /// </summary>
        public ProductMetadataDto()
        {
            Regions = new List<RegionDto>();
            Regulations = new List<RegulationDto>();
            Industries = new List<IndustryDto>();
        }
    }
}
