// Stand-in for com.softwarekey.Client.Utils.Xml: reading and writing the typed values of the
// stand-in's XML documents (licence files, requests, responses).
using System;
using System.Globalization;
using System.Xml;

namespace com.softwarekey.Client.Utils.Xml
{
    public static class XmlValues
    {
        public static void Write(XmlElement parent, string name, object value)
        {
            var element = parent.OwnerDocument.CreateElement(name);
            switch (value)
            {
                case null:
                    break;
                case DateTime date:
                    element.InnerText = date.ToString("o", CultureInfo.InvariantCulture);
                    break;
                case IFormattable formattable:
                    element.InnerText = formattable.ToString(null, CultureInfo.InvariantCulture);
                    break;
                default:
                    element.InnerText = value.ToString();
                    break;
            }
            parent.AppendChild(element);
        }

        public static string ReadString(XmlNode parent, string name)
        {
            return parent?.SelectSingleNode(name)?.InnerText;
        }

        public static int ReadInt(XmlNode parent, string name)
        {
            var text = ReadString(parent, name);
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : 0;
        }

        public static DateTime ReadDate(XmlNode parent, string name)
        {
            var text = ReadString(parent, name);
            return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var value) ? value : DateTime.MinValue;
        }
    }
}
