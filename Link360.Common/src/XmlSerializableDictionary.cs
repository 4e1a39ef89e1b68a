using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Link360.Common
{
    /// <summary>
    /// A dictionary that XmlSerializer can write and read. Each entry is an item element holding a
    /// key and a value element; each carries the type of its content, so object values of any
    /// serializable type (bool, int, enums, strings, classes) come back with their own type.
    /// </summary>
    [XmlRoot("dictionary")]
    public class XmlSerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        private const string ItemElement = "item";
        private const string KeyElement = "key";
        private const string ValueElement = "value";
        private const string TypeAttribute = "type";

        public XmlSerializableDictionary()
        {
        }

        public XmlSerializableDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary)
        {
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            var isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty) return;

            reader.MoveToContent();
            while (reader.NodeType == XmlNodeType.Element)
            {
                var item = (XElement)XNode.ReadFrom(reader);
                var key = (TKey)ReadEntry(item.Element(KeyElement));
                var value = (TValue)ReadEntry(item.Element(ValueElement));
                this[key] = value;
                reader.MoveToContent();
            }

            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            foreach (var pair in this)
            {
                writer.WriteStartElement(ItemElement);
                WriteEntry(writer, KeyElement, pair.Key);
                WriteEntry(writer, ValueElement, pair.Value);
                writer.WriteEndElement();
            }
        }

        private static object ReadEntry(XElement entry)
        {
            var typeName = (string)entry?.Attribute(TypeAttribute);
            if (typeName == null) return null;

            var type = Type.GetType(typeName, true);
            var content = entry.Elements().First();
            using (var contentReader = content.CreateReader())
            {
                return new XmlSerializer(type).Deserialize(contentReader);
            }
        }

        private static void WriteEntry(XmlWriter writer, string elementName, object content)
        {
            writer.WriteStartElement(elementName);
            if (content != null)
            {
                var type = content.GetType();
                writer.WriteAttributeString(TypeAttribute, GetTypeName(type));

                var namespaces = new XmlSerializerNamespaces();
                namespaces.Add(string.Empty, string.Empty);
                new XmlSerializer(type).Serialize(writer, content, namespaces);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Framework types are named by full name alone; others also by their assembly's simple
        /// name, so a file stays readable after a version change.
        /// </summary>
        private static string GetTypeName(Type type)
        {
            if (type.Assembly == typeof(object).Assembly) return type.FullName;

            return type.FullName + ", " + type.Assembly.GetName().Name;
        }
    }
}
