using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace TORVOVO.Core.Application
{
    /// <summary>
    /// Reads version 1 of the application manifest; other roots or versions give null, so that a
    /// later registered loader can try.
    /// </summary>
    public class ApplicationManifestLoaderV1 : Packages.ManifestLoaderBase
    {
        private const string ManifestVersion = "1";
        private const string SchemaNamespace = "http://schemas.syranex.com/markware/packaging/2013/07/appmanifest.xsd";

        public override Packages.ManifestMetadataBase Load(Stream stream)
        {
            var document = XDocument.Load(stream);
            stream.Position = 0;

            if (document.Root.Name.LocalName != ApplicationManifest.RootManifestElementName) return null;
            if ((string)document.Root.Attribute(Packages.ManifestMetadataBase.ManifestVersionAttributeName) != ManifestVersion) return null;

            var manifest = (ApplicationManifest)new XmlSerializer(typeof(ApplicationManifest), SchemaNamespace).Deserialize(stream);
            stream.Position = 0;

            return manifest;
        }
    }
}
