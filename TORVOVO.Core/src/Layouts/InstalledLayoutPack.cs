/*
 * Reads and writes one installed layout pack record as an XML element whose ID, version and
 * release date are stored as attributes. CreateFromXml and TranslateToXml use the same
 * attribute-name constants, so a record written by one can be read by the other under the same
 * culture.
 */
using System;
using System.Linq;
using System.Xml;

namespace TORVOVO.Core.Layouts
{
    public class InstalledLayoutPack
    {
        public const string LAYOUTPACK_NODE = "LayoutPack";
        public const string LAYOUTPACK_IDATTRIBUTE = "LayoutPackId";
        public const string LAYOUTPACK_RELEASEDATEATTRIBUTE = "ReleaseDate";
        public const string LAYOUTPACK_VERSIONATTRIBUTE = "Version";

        public string LayoutPackId { get; set; }
        public string Version { get; set; }
        public DateTime ReleaseDate { get; set; }

        public static InstalledLayoutPack CreateFromXml(XmlNode node)
        {
            var plp = new InstalledLayoutPack();

            // A missing attribute or an unparsable date throws at that point and the exception is
            // swallowed, so fields after the failure keep their defaults, e.g. ReleaseDate stays
            // DateTime.MinValue.
            try
            {
                plp.LayoutPackId = node.Attributes[LAYOUTPACK_IDATTRIBUTE].Value;
                plp.Version = node.Attributes[LAYOUTPACK_VERSIONATTRIBUTE].Value;
                plp.ReleaseDate = DateTime.Parse(node.Attributes[LAYOUTPACK_RELEASEDATEATTRIBUTE].Value);
            }
            catch
            {
            }

            return plp;
        }

        public void TranslateToXml(XmlDocument xmlDocument, XmlNode parentNode)
        {
            var element = xmlDocument.CreateElement(LAYOUTPACK_NODE);

            var idAttribute = xmlDocument.CreateAttribute(LAYOUTPACK_IDATTRIBUTE);
            idAttribute.Value = this.LayoutPackId;
            element.Attributes.Append(idAttribute);

            var versionAttribute = xmlDocument.CreateAttribute(LAYOUTPACK_VERSIONATTRIBUTE);
            versionAttribute.Value = this.Version;
            element.Attributes.Append(versionAttribute);

            var releaseDateAttribute = xmlDocument.CreateAttribute(LAYOUTPACK_RELEASEDATEATTRIBUTE);
            // Written in the current culture's default date format, which DateTime.Parse in
            // CreateFromXml reads back when the culture is the same.
            releaseDateAttribute.Value = this.ReleaseDate.ToString();
            element.Attributes.Append(releaseDateAttribute);

            parentNode.AppendChild(element);
        }      
    }
}
