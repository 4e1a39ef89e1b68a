using System.Runtime.Serialization;

namespace AppStoreServiceDtos
{
    [DataContract]
    public class ProductQuery
    {
        /// <summary>
        /// Plain int codes. An unset field arrives as zero.
        /// </summary>
        [DataMember]
        public int Category { get; set; } // either an Application, Actions, Plugin, Browser Plugin, etc.

        /// <summary>
        /// Used for faceted search
        /// </summary>
        [DataMember]
        public int Industry { get; set; } // E.g., Health, Manufacturing, Government, etc.

        /// <summary>
        /// (Optional) Will determine if Binary data for the Product/App should be included;
        /// either as part of the product DTO or as a separate stream
        /// Defaults to false;
        /// </summary>
        [DataMember]
        public bool IncludeImageBinary { get; set; }

        /// <summary>
        /// (Optional) Will determine if Binary data for the Product/App should be included;
        /// either as part of the product DTO or as a separate stream
        /// Defaults to false;
        /// </summary>
        [DataMember]
        public bool IncludeDataBinary { get; set; }

        [DataMember]
        public bool IncludeAppImageUrlPaths { get; set; }

        [DataMember]
        public bool IncludeBundleInformation { get; set; }

        [DataMember]
        public bool IncludeServices { get; set; }


        /// <summary>
        /// IncludeBundleInformation and IncludeServices default to true, while the binary flags
        /// stay false. DataContractSerializer skips this constructor, so a deserialized query that
        /// omits them gets false.
        /// </summary>
        public ProductQuery()
        {
            IncludeBundleInformation = true;
            IncludeServices = true;
        }

        [DataMember]
        public bool? IsHidden { get; set; } // If this is set to null we will ignore this propery when querying the products.

    }
}
