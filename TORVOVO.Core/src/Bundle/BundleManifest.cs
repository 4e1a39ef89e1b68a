/*
 * Defines the XML shape of a bundle manifest: a bundle root element with an applications list of
 * application ids.
 */
using System.Xml.Serialization;


namespace TORVOVO.Core.Bundle
{
    [XmlType( "bundle" )]
    public class BundleManifest : Packages.ManifestMetadataBase
    {
        public const string RootManifestElementName = "bundle";

        [XmlArray( "applications" )]
        [XmlArrayItem( "application" )]
        public string[] ApplicationsIds { get; set; }
    }
}
