using System.Xml;

namespace TORVOVO.Common.Components.Controls.LoadSchemeControl.Scheme
{
    /// <summary>
    /// The small XML reads and writes DataImportSchemeSerializer uses. A missing attribute or
    /// element reads as null.
    /// </summary>
    internal static class XmlNodeExtensions
    {
        /// <summary>
        /// Appends the declaration to the document itself. Call it on an empty document, before the
        /// root element is added, because XmlDocument only accepts a declaration as its first node.
        /// </summary>
        public static XmlDeclaration CreateXmlDeclaration(this XmlDocument document)
        {
            XmlDeclaration declaration = document.CreateXmlDeclaration("1.0", "utf-8", null);
            document.AppendChild(declaration);
            return declaration;
        }

        public static void WriteAttributeValue(this XmlNode node, string name, string value)
        {
            XmlAttribute attribute = node.OwnerDocument.CreateAttribute(name);
            // A null value is written as an empty attribute, so reading it back gives an empty
            // string, not null.
            attribute.Value = value ?? string.Empty;
            node.Attributes.SetNamedItem(attribute);
        }

        public static XmlElement WriteElement(this XmlNode node, string name, string value)
        {
            // Null prefix and namespace URI put the element in no namespace.
            XmlElement element = node.OwnerDocument.CreateElement(null, name, null);
            element.InnerText = value ?? string.Empty;
            node.AppendChild(element);
            return element;
        }

        public static string ReadAttributeValue(this XmlNode node, string name)
        {
            // A null node, a node without an attribute collection, or a missing attribute all read
            // as null.
            return node?.Attributes?[name]?.Value;
        }

        public static string ReadInnerText(this XmlNode node, string xpath)
        {
            // Returns null when the node is null or the XPath matches nothing.
            return node?.SelectSingleNode(xpath)?.InnerText;
        }
    }
}
