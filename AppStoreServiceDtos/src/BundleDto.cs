/*
 * Describes one bundle as read back from the store, as a data contract. It implements IPackageDto.
 * It also carries localized display text, price strings, the ids of the contained applications and
 * optional nested metadata and per-app details. Nothing is initialized here, so every reference
 * member stays null until it is assigned or deserialized.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AppStoreServiceDtos
{
    [DataContract]
    public class BundleDto : IPackageDto
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string PackageId { get; set; }

        [DataMember]
        public string HeadingValue { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public long PackageDataSize { get; set; }

        [DataMember]
        public string PackageDataUrl { get; set; }

        [DataMember]
        public string[] ApplicationIds { get; set; }

        [DataMember]
        public byte[] ImageData { get; set; }

        [DataMember]
        public string TitleString { get; set; }

        [DataMember]
        public string DescriptionString { get; set; }

        [DataMember]
        public string ApplicationDescription { get; set; }

        [DataMember]
        public string Features { get; set; }

        [DataMember]
        public string Price { get; set; }

        [DataMember]
        public string PriceIfPurchasedSeparately { get; set; }

        [DataMember]
        public PurchaseType PurchaseType { get; set; }

        /// <summary>
        /// Holds the bundle's image list. When a BundleMetadataDto is built through its
        /// constructor, that list starts empty.
        /// </summary>
        [DataMember]
        public BundleMetadataDto Metadata { get; set; }

        [DataMember]
        public string BundleImageUrl { get; set; }

        /// <summary>
        /// Per-app display details. This stays null unless it is filled explicitly, unlike the
        /// Images list inside Metadata.
        /// </summary>
        [DataMember]
        public List<AppDetailsDto> ApplicationDetails { get; set; }

        /// <summary>
        /// This is a value type, so an unset date reads as DateTime.MinValue rather than null.
        /// </summary>
        [DataMember]
        public DateTime ReleaseDate { get; set; }

        [DataMember]
        public string SyranexIdUrl { get; set; }

        [DataMember]
        public string SyranexIdSKU { get; set; }

        [DataMember]
        public string[] BundleAddOnApps { get; set; }
    }
}
