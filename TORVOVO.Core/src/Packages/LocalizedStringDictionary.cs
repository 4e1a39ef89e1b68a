/*
 * Dictionary from language code to text that XmlSerializer reads and writes as a series of
 * localization elements, each with a lang attribute and the text as its content.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace TORVOVO.Core.Packages
{
    public class LocalizedStringDictionary : Dictionary<string, string>, IXmlSerializable
    {
        private const string LocalizationElementName = "localization";

        private const string LanguageAttributeName = "lang";

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Expects the reader on the wrapper element; it moves to the first localization child,
            // reads each sibling in turn, stops at the first one without a lang attribute, and
            // then consumes the wrapper's end tag.
            reader.ReadToDescendant(LocalizationElementName);

            do
            {
                var language = reader.GetAttribute(LanguageAttributeName);
                var localizedString = reader.ReadString();

                if (language == null)
                {
                    break;
                }

                // Add throws on a repeated lang value, so each language may appear only once.
                Add(language, localizedString);
            } while (reader.ReadToNextSibling(LocalizationElementName));

            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            foreach (var language in Keys)
            {
                var localizedString = this[language];

                writer.WriteStartElement(LocalizationElementName);
                writer.WriteAttributeString(LanguageAttributeName, language);
                writer.WriteString(localizedString);
                writer.WriteEndElement();
            }
        }
    }
}
