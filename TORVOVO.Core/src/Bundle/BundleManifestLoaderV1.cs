/*
 * Reads version-1 bundle manifests. Verify checks the root element name and version attribute,
 * then XmlSerializer builds a BundleManifest from the same stream. A null result tells the caller
 * the content is not this version.
 */
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace TORVOVO.Core.Bundle
{
    public class BundleManifestLoaderV1 : Packages.ManifestLoaderBase
    {
        private const string ManifestVersion = "1";
        private const string SchemaNamespace = "http://schemas.syranex.com/markware/packaging/2013/07/appmanifest.xsd";

        public override Packages.ManifestMetadataBase Load( Stream stream )
        {
            if ( !Verify( stream ) ) return null;

            var serializerNamespaces = new XmlSerializerNamespaces();
            serializerNamespaces.Add( string.Empty, SchemaNamespace );
            // Because the schema namespace is the default namespace, the root element must be in
            // that namespace to deserialize.
            var xmlSerializer = new XmlSerializer( typeof( BundleManifest ), SchemaNamespace );
            var manifest = (BundleManifest)xmlSerializer.Deserialize( stream );

            // Rewinding here and in Verify requires a seekable stream, and it leaves the stream at
            // its start for any later reader.
            stream.Position = 0;

            return manifest;
        }

        private bool Verify( Stream stream )
        {
            var xDocument = XDocument.Load( stream );
            stream.Position = 0;

            if ( xDocument.Root.Name.LocalName != BundleManifest.RootManifestElementName ) return false;

            var versionAttribute = xDocument.Root.Attribute( XName.Get( "manifestVersion" ) );
            if ( versionAttribute == null ) return false;

            return versionAttribute.Value == ManifestVersion;
        }
    }
}
