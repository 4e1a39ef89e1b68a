/*
 * Groups boolean switches a caller sends when asking for bundles, each naming a part of the
 * result.
 */
using System.Runtime.Serialization;

namespace AppStoreServiceDtos
{
    [DataContract]
    public class BundleQueryOptions
    {
        [DataMember]
        public bool IncludeImageBinary { get; set; }

        [DataMember]
        public bool IncludeAppDetails { get; set; }

        [DataMember]
        public bool IncludeBundleImageUrl { get; set; }

        [DataMember]
        public bool IncludeAppImageUrlPaths { get; set; }

        [DataMember]
        public bool IncludeAppDetailsCategory { get; set; }

        /// <summary>
        /// Nullable, so a caller can send true, false or no value at all.
        /// </summary>
        [DataMember]
        public bool? IsHidden { get; set; }
    }
}
