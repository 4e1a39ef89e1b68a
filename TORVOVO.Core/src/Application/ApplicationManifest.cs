using System.Xml.Serialization;

namespace TORVOVO.Core.Application
{
    /// <summary>
    /// The manifest (MWApp.xml) of an application add-in: the package fields plus the services it
    /// offers, the applications it extends, its related app and the contract version it was built
    /// against.
    /// </summary>
    [XmlType("application")]
    public class ApplicationManifest : Packages.ManifestMetadataBase
    {
        /// <summary>Must match the XmlType name; the loader compares the root's name with it.</summary>
        public const string RootManifestElementName = "application";

        [XmlArray("services")]
        [XmlArrayItem("service")]
        public string[] Services { get; set; }

        [XmlArray("extensibility")]
        [XmlArrayItem("application")]
        public string[] Extensibility { get; set; }

        [XmlArray("localizations")]
        [XmlArrayItem("culture")]
        public string[] Localizations { get; set; }

        [XmlArray("helpLocalizations")]
        [XmlArrayItem("culture")]
        public string[] HelpLocalizations { get; set; }

        [XmlElement("relatedApp")]
        public string RelatedApp { get; set; }

        [XmlElement("contractVersion")]
        public string ContractVersion { get; set; }

        [XmlElement("alwaysLoadApplication")]
        public bool AlwaysLoadApplication { get; set; }
    }
}
