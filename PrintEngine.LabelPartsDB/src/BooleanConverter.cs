using System;
using System.Xml;

namespace PrintEngine.LabelPartsDB
{
    internal static class BooleanConverter
    {
        internal static bool Convert(XmlNode node)
        {
            //xml is not case sensitive so allow user of software to use TRUE, True, true, etc.
            var boolean = false;
            if (node != null)
            {
                if (node.NodeType == XmlNodeType.Attribute)
                {
                    // XmlConvert.ToBoolean accepts only "true", "false", "1" and "0", so
                    // lower-casing first lets "TRUE" or "False" through; other text throws
                    // FormatException.
                    boolean = XmlConvert.ToBoolean(node.Value.ToLowerInvariant());
                }
                else
                {
                    // An empty element counts as false rather than throwing.
                    if (!String.IsNullOrEmpty(node.InnerText))
                        boolean = XmlConvert.ToBoolean(node.InnerText.ToLowerInvariant());
                }
            }
            return boolean;
        }
    }
}
