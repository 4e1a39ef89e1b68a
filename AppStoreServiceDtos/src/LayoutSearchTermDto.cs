/*
 * Maps keys to localized texts for one layout search term and exposes the "en-US" entry.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AppStoreServiceDtos
{
    [DataContract]
    public class LayoutSearchTermDto
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public Dictionary<string, string> LocalizedSearchTerms { get; set; }

        public string LocalizedSearchTermValueInEnglish
        {
            get
            {
                // A null or empty dictionary yields null. A non-empty one without an "en-US" key
                // makes the indexer throw KeyNotFoundException.
                return LocalizedSearchTerms == null || LocalizedSearchTerms.Count == 0 ? null : LocalizedSearchTerms["en-US"];
            }
        }

        public LayoutSearchTermDto()
        {
            LocalizedSearchTerms = new Dictionary<string, string>();
        }
    }
}
