using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace AppStoreServiceDtos
{
    /// <summary>
    /// Also serves as a versioned package. PackageId is an explicit interface member mapped onto
    /// ProductId, so it is not a separate serialized field.
    /// </summary>
    [DataContract]
    public class ProductDto : IVersionedPackageDto
    {
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// This is the external ID of this product. It should be indexed and unique!
        /// </summary>
        [DataMember]
        public string ProductId { get; set; }

        /// <summary>
        /// This is the type of application this is.
        /// </summary>
        [DataMember]
        public string ApplicationType { get; set; }

        /// <summary>
        /// Still a DataMember, so it stays in the serialized contract even if unused.
        /// </summary>
        [DataMember]
        public string[] Services { get; set; } // Obsolete - not used in AppStore Web APIs

        /// <summary>
        /// Url to the file containing the icon/thumbnail image of this product
        /// </summary>
        [DataMember]
        public string ImageUrl { get; set; }

        /// <summary>
        /// Raw image bytes, sent alongside or instead of ImageUrl. They can be large, see
        /// ProductQuery.IncludeImageBinary.
        /// </summary>
        [DataMember]
        public byte[] ImageData { get; set; }

        /// <summary>
        /// The data of this product
        /// </summary>
        [Obsolete]
        [DataMember]
        public byte[] ProductData { get; set; }

        /// <summary>
        /// (Freetext) Version information of this product. If the version number changes
        /// the product should be replaced (if already installed). Typically, this would not be
        /// shown to users.
        /// </summary>
        [DataMember]
        public string Version { get; set; }

        /// <summary>
        /// (Enum) The Type of product - Free or Paid.
        /// </summary>
        [DataMember]
        public PurchaseType PurchaseType { get; set; }


        /// <summary>
        /// This is an ID that can be queried against the ERP system. If value is not empty, in the future
        /// the product can be purchased.
        /// </summary>
        [DataMember]
        public string SyranexIdUrl { get; set; }

        /// <summary>
        /// The date this product entered the Printer App Store
        /// </summary>
        [DataMember]
        public DateTime ReleaseDate { get; set; }


        [DataMember]
        public string DataFileName { get; set; } // No longer used - but set by the web APIs

        /// <summary>
        /// Metadata about the product. Includes Author, Version and Organization.
        /// </summary>
        [DataMember]
        public ProductMetadataDto ProductMetadata { get; set; }

        [DataMember]
        public string HelpFileName { get; set; }
        /// <summary>
        /// Plain strings, unlike the obsolete per-language dictionaries below.
        /// </summary>
        [DataMember]
        public string DescriptionString { get; set; } // No longer part of DTO, added here to make serrialization easier (python)

        [DataMember]
        public string TitleString { get; set; }  // No longer part of DTO, added here to make serrialization easier (python)

        [DataMember]
        public string ToolTipString { get; set; }  // No longer part of DTO, added here to make serrialization easier (python)
        /// <summary>
        /// Kept as text. PurchaseType, not this value, carries the Free or Paid flag.
        /// </summary>
        [DataMember]
        public string Price { get; set; } // No longer part of DTO, added here to make serrialization easier (python)

        /// <summary>
        /// This description will be available when installing a running .NET 4 extension.
        /// </summary>
        [DataMember]
        public string ApplicationDescription { get; set; }
        [DataMember]
        public string ReleaseNotesFileName { get; set; }

        [DataMember]
        public string UpdateDescription { get; set; } // No longer part of DTO, added here to make serrialization easier (python)
        [DataMember]
        public string Features { get; set; }

        [DataMember]
        public string Language { get; set; }

        /// <summary>
        /// These obsolete members are still DataMembers, so DataContract serialization carries
        /// them. XmlIgnore leaves them out of XmlSerializer output only, which cannot handle the
        /// Dictionary members anyway.
        /// </summary>
        [Obsolete]
        [XmlIgnore]
        [DataMember]
        public string Name { get; set; }

        [Obsolete]
        [XmlIgnore]
        [DataMember]
        public Dictionary<string, string> ToolTip { get; set; }

        [Obsolete]
        [XmlIgnore]
        [DataMember]
        public Dictionary<string, string> Title { get; set; }

        [Obsolete]
        [XmlIgnore]
        [DataMember]
        public Dictionary<string, string> Description { get; set; }

        /// <summary>
        /// The size of the package. Typically found in the header file of the package.
        /// </summary>
        [DataMember]
        public long PackageDataSize { get; set; }

        /// <summary>
        /// This is reachable only through IPackageDto. It reads and writes ProductId, so both names
        /// always hold the same value.
        /// </summary>
        string IPackageDto.PackageId
        {
            get { return ProductId; }
            set { ProductId = value; }
        }

        /// <summary>
        /// Url to the file containing the data of this product.
        /// </summary>
        [DataMember]
        public string PackageDataUrl { get; set; }

        [DataMember]
        public string SyranexIdSKU { get; set; }
        [DataMember]
        public string SyranexFamilyUrl { get; set; }

        [DataMember]
        public string[] BundelIds { get; set; } // Included in HL-1210 bundel


        /// <summary>
        /// Fills metadata and the dictionaries for objects built in code. DataContractSerializer
        /// does not run constructors, so deserialized instances can still carry nulls here.
        /// </summary>
        public ProductDto()
        {
            ProductMetadata = new ProductMetadataDto();
            ToolTip = new Dictionary<string, string>();
            Description = new Dictionary<string, string>();
            Title = new Dictionary<string, string>();
        }

        /// <summary>
        /// Specify whether the product should be hidden in the store.
        /// </summary>
        [DataMember]
        public bool IsHidden { get; set; }
    }
}
