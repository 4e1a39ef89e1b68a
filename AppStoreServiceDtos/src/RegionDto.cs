/*
 * Links a region type to a content id as a data contract, with an obsolete Name member kept in the
 * contract.
 */
using System;
using System.Runtime.Serialization;

namespace AppStoreServiceDtos
{
    [DataContract]
    public class RegionDto
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        [Obsolete("Name was never set and will never be set. Will always be empty string. Not removing because I do not want to version the contracts for something that has never been set before.")]
        public string Name { get; set; }

        [DataMember]
        public RegionType RegionType { get; set; }

        [DataMember]
        public int ContentId { get; set; }
    }
}
