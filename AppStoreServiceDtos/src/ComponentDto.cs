/*
 * Describes one component as a data contract that implements IPackageDto. It carries identity,
 * version, release data, the localized name and description text for one Language, and the size
 * and URL of the package data.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace AppStoreServiceDtos
{
    [DataContract]
    public class ComponentDto : IPackageDto
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string ComponentId { get; set; }

        [DataMember]
        public string ImageUrl { get; set; }

        [DataMember]
        public byte[] ImageData { get; set; }

        /// <summary>
        /// Marked obsolete but still a data member, so it stays in the serialized contract.
        /// </summary>
        [Obsolete]
        [DataMember]
        public byte[] ComponentData { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public PurchaseType PurchaseType { get; set; }

        [DataMember]
        public string SyranexIdUrl { get; set; }

        [DataMember]
        public DateTime ReleaseDate { get; set; }

        [DataMember]
        public string DataFileName { get; set; }

        [DataMember]
        public string ReleaseNotesName { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string DescriptionString { get; set; }

        [DataMember]
        public string UpdateDescription { get; set; }

        [DataMember]
        public string Language { get; set; }

        [DataMember]
        public string ReleaseNotesFileName { get; set; }

        /// <summary>
        /// XmlIgnore makes XmlSerializer skip this member, since XmlSerializer cannot handle a
        /// Dictionary, while the data contract still includes it.
        /// </summary>
        [Obsolete]
        [XmlIgnore]
        [DataMember]
        public Dictionary<string, string> Description { get; set; }

        [DataMember]
        public long PackageDataSize { get; set; }

        [DataMember]
        public string PackageDataUrl { get; set; }

        /// <summary>
        /// This explicit interface member is reachable only through an IPackageDto reference. It
        /// has no DataMember and stores nothing of its own. Reading or writing it goes straight to
        /// ComponentId, so setting it to "x" makes ComponentId "x".
        /// </summary>
        string IPackageDto.PackageId { get => ComponentId; set => ComponentId = value; }

        /// <summary>
        /// Creates the obsolete Description dictionary empty so it is never null on a newly built
        /// instance.
        /// </summary>
        public ComponentDto()
        {
            Description = new Dictionary<string, string>();
        }
    }
}
