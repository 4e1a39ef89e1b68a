/*
 * Shared package-manifest fields bound by XmlSerializer: the manifest version as an attribute,
 * plain values as child elements, and title, description, tooltip and full description as
 * per-language dictionaries.
 */
using System.Xml.Serialization;

namespace TORVOVO.Core.Packages
{
    public abstract class ManifestMetadataBase
    {
        public const string ManifestVersionAttributeName = "manifestVersion";

        [XmlAttribute(ManifestVersionAttributeName)]
        public string ManifestVersion { get; set; }
        
        [XmlElement("id")]
        public string Id { get; set; }
        
        [XmlElement("version")]
        public string Version { get; set; }
        
        /// <summary>
        /// PackageInfoBase reads Title without a null check, so a manifest needs a title entry for
        /// the current culture or for en-US.
        /// </summary>
        [XmlElement("title")]
        public LocalizedStringDictionary Title { get; set; }
        
        [XmlElement("iconFile")]
        public string IconFile { get; set; }
        
        [XmlElement("type")]
        public string Type { get; set; }
        
        /// <summary>
        /// Bound from the purposeCategory element, not from an element named category.
        /// </summary>
        [XmlElement("purposeCategory")]
        public string Category { get; set; }
        
        [XmlElement("description")]
        public LocalizedStringDictionary Description { get; set; }
        
        [XmlElement("toolTip")]
        public LocalizedStringDictionary Tooltip { get; set; }

        [XmlElement("fulldescription")]
        public LocalizedStringDictionary FullDescription { get; set; }
        
        [XmlElement("descriptionImageFile")]
        public string DescriptionImageFile { get; set; }
    }
}
