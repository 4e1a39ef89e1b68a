using System.Runtime.Serialization;

namespace AppStoreServiceDtos
{
    /// <summary>
    /// Category with its name already resolved for one language.
    /// </summary>
    [DataContract]
    public class CategoryDto
    {
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// The unique Identifier for the category.
        /// </summary>
        [DataMember]
        public string CategoryId { get; set; }

        /// <summary>
        /// Localized Name of the category according to language field
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Language { get; set; }
    }
}
