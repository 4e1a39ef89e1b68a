/*
 * Maps keys to localized names for a layout category. It exposes the "en-US" entry as a
 * convenience.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AppStoreServiceDtos
{
    [DataContract]
    public class LayoutCategoryDto
    {
        [DataMember]
        public int ID { get; set; }

        /// <summary>
        /// Has no DataMember inside a DataContract, so it is left out of data-contract
        /// serialization.
        /// </summary>
        public string LayoutPackId { get; set; }

        [DataMember]
        public Dictionary<string, string> LocalizedCategories { get; set; }

        public string LocalizedCategoriesValueInEnglish
        {
            get
            {
                // Returns null when the dictionary is null or empty. Otherwise it reads the
                // "en-US" key, and a non-empty dictionary lacking that key makes the indexer throw
                // KeyNotFoundException.
                return LocalizedCategories == null || LocalizedCategories.Count == 0 ? null : LocalizedCategories["en-US"];
            }
        }

        public LayoutCategoryDto()
        {
            LocalizedCategories = new Dictionary<string, string>();
        }
    }
}
