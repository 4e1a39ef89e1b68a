using System.Runtime.Serialization;

namespace AppStoreServiceDtos
{
    /// <summary>
    /// Every flag defaults to false, so a plain query returns no icon, data or thumbnail content.
    /// Set each one to opt in.
    /// </summary>
    [DataContract]
    public class LayoutPackQuery
    {
        /// <summary>
        /// (Optional) Will determine if Binary data for the LayoutPack Icon should be included:
        /// Defaults to false;
        /// </summary>
        [DataMember]
        public bool IncludeIconBinary { get; set; }

        /// <summary>
        /// (Optional) Will determine if Binary data for the LayoutPack Datafile should be included;
        /// either as part of the product DTO or as a separate stream
        /// Defaults to false;
        /// </summary>
        [DataMember]
        public bool IncludeDataBinary { get; set; }

        /// <summary>
        /// Also false unless set, like the binary flags above.
        /// </summary>
        [DataMember]
        public bool IncludeThumbnailImageContent { get; set; }

    }
}
