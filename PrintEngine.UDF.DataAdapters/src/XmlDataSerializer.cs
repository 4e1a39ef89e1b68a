/*
 * Converts between a name-to-values dictionary and the XML text that XmlDataAdapter stores.
 * Serialize writes a fields root with one field element per entry, names it in a name attribute
 * and holds each value in a value element; Deserialize reads that shape back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace PrintEngine.UDF.DataAdapters
{
    public static class XmlDataSerializer
    {
        public static string Serialize(IDictionary<string,IEnumerable<string>> customData)
        {
            List<XElement> fields = new List<XElement>();

            foreach (var temp in customData)
            {
                // For {"City": ["A","B"]} this yields <field
                // name="City"><value>A</value><value>B</value></field>.
                var values = temp.Value.Select(v => new XElement("value", v));
                XElement field = new XElement("field", values);
                field.Add(new XAttribute("name", temp.Key));

                fields.Add(field);
            }

            return new XElement("fields", fields).ToString();
        }

        public static IDictionary<string, IEnumerable<string>> Deserialize(string xml)
        {
            Dictionary<string, IEnumerable<string>> result = new Dictionary<string, IEnumerable<string>>();
            XElement doc = XElement.Parse(xml);
            foreach (XElement el in doc.Elements())
            {
                string key;
                var nameAttribute = el.Attributes("name").FirstOrDefault();
                if (nameAttribute != null)
                {
                    key = nameAttribute.Value;
                }
                else
                {
                    // Without a name attribute the element's own local name becomes the key, so
                    // <City> maps to City.
                    key = el.Name.LocalName;
                }
                
                // Values are the text of all descendant elements in document order, evaluated
                // lazily; a repeated key makes Add throw.
                result.Add(key, el.Descendants().Select(v => v.Value));
            }

            return result;
        }
    }
}
