/*
 * Carries everything needed to upload one product: identity, type, services, version, purchase
 * type, release data, the raw product and image bytes, file names and sizes, nested metadata and
 * per-key localized texts. The constructor creates the metadata object, all eight dictionaries and
 * the image list. Services, the byte arrays and the strings stay null until assigned.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AppStoreServiceDtos
{
    [DataContract]
    public class ProductUploadDto
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string ProductId { get; set; }

        [DataMember]
        public string ApplicationType { get; set; }

        [DataMember]
        public string[] Services { get; set; }

        [DataMember]
        public string ImageUrl { get; set; }

        [DataMember]
        public byte[] ImageData { get; set; }

        [DataMember]
        public byte[] ProductData { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public PurchaseType PurchaseType { get; set; }

        [DataMember]
        public string SyranexIdUrl { get; set; }

        [DataMember]
        public string SyranexFamilyUrl { get; set; }

        [DataMember]
        public DateTime ReleaseDate { get; set; }

        [DataMember]
        public string DataFileName { get; set; }

        /// <summary>
        /// Created by the constructor, so its Regions, Regulations and Industries lists exist at
        /// once while its Images list is still null.
        /// </summary>
        [DataMember]
        public ProductMetadataDto ProductMetadata { get; set; }

        [DataMember]
        public string HelpFileName { get; set; }

        [DataMember]
        public long DataFileSize { get; set; }

        /// <summary>
        /// Despite the singular name, this is a dictionary of file names keyed like the other
        /// localization maps, not one string.
        /// </summary>
        [DataMember]
        public Dictionary<string, string> ReleaseNotesFileName { get; set; }

        [DataMember]
        public Dictionary<string, string> DescriptionLocalizations { get; set; }

        [DataMember]
        public Dictionary<string, string> TitleLocalizations { get; set; }

        [DataMember]
        public Dictionary<string, string> ToolTipLocalizations { get; set; }

        [DataMember]
        public Dictionary<string, string> PriceLocalizations { get; set; }

        [DataMember]
        public Dictionary<string, string> ApplicationDescriptionLocalizations { get; set; }

        [DataMember]
        public Dictionary<string, string> UpdateDescriptionLocalizations { get; set; }

        [DataMember]
        public Dictionary<string, string> FeaturesLocalizations { get; set; }

        [DataMember]
        public List<ImageDto> ImageLocalizations { get; set; }

        /// <summary>
        /// Creating the collections here lets callers add entries directly. For example,
        /// TitleLocalizations.Add(key, text) works on a new instance without a null check.
        /// </summary>
        public ProductUploadDto()
        {
            ProductMetadata = new ProductMetadataDto();
            DescriptionLocalizations = new Dictionary<string, string>();
            TitleLocalizations = new Dictionary<string, string>();
            ApplicationDescriptionLocalizations = new Dictionary<string, string>();
            UpdateDescriptionLocalizations = new Dictionary<string, string>();
            PriceLocalizations = new Dictionary<string, string>();
            ToolTipLocalizations = new Dictionary<string, string>();
            FeaturesLocalizations = new Dictionary<string, string>();
            ReleaseNotesFileName = new Dictionary<string, string>();
            ImageLocalizations = new List<ImageDto>();
        }
    }
}
