/*
 * Carries everything needed to upload one bundle: identity and version, the raw bundle and image
 * bytes, the ids of the contained applications and per-key localized texts for title,
 * descriptions, benefits and prices. The constructor creates all six localization dictionaries and
 * the image list empty. Metadata, ApplicationIds, BundleAddOnApps and the byte arrays stay null
 * until assigned.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AppStoreServiceDtos
{
    [DataContract]
    public class BundleUploadDto
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string PackageId { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public byte[] ImageData { get; set; }

        [DataMember]
        public string[] ApplicationIds { get; set; }

        /// <summary>
        /// Not created by the constructor, so a new upload has no metadata object and no image list
        /// until one is assigned.
        /// </summary>
        [DataMember]
        public BundleMetadataDto Metadata { get; set; }

        [DataMember]
        public PurchaseType PurchaseType { get; set; }

        [DataMember]
        public string SyranexIdUrl { get; set; }

        /// <summary>
        /// Stored separately from BundleData, so it is not computed from that array's length.
        /// </summary>
        [DataMember]
        public long DataFileSize { get; set; }

        [DataMember]
        public Dictionary<string, string> TitleLocalizations { get; set; }

        [DataMember]
        public Dictionary<string, string> DescriptionLocalizations { get; set; }

        [DataMember]
        public Dictionary<string, string> ApplicationDescriptionLocalizations { get; set; }

        [DataMember]
        public Dictionary<string, string> BenifitsLocalizations { get; set; }

        [DataMember]
        public Dictionary<string, string> PriceLocalizations { get; set; }

        [DataMember]
        public Dictionary<string, string> PriceIfPurchasedSeparatelyLocalizations { get; set; }

        [DataMember]
        public string DataFileName { get; set; }

        [DataMember]
        public byte[] BundleData { get; set; }

        [DataMember]
        public List<ImageDto> ImageLocalizations { get; set; }

        [DataMember]
        public string[] BundleAddOnApps { get; set; }

        /// <summary>
        /// Creating the collections here lets callers add entries straight away, for example
        /// TitleLocalizations.Add(key, text), without first checking for null.
        /// </summary>
        public BundleUploadDto()
        {
            TitleLocalizations = new Dictionary<string, string>();
            DescriptionLocalizations = new Dictionary<string, string>();
            ApplicationDescriptionLocalizations = new Dictionary<string, string>();
            BenifitsLocalizations = new Dictionary<string, string>();
            PriceLocalizations = new Dictionary<string, string>();
            PriceIfPurchasedSeparatelyLocalizations = new Dictionary<string, string>();
            ImageLocalizations = new List<ImageDto>();
        }
    }
}
