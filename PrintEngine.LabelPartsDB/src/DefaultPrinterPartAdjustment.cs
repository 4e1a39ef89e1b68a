/*
 * Holds a part's placement values for one Y-number: part id and name, horizontal and vertical
 * offsets and a rotation. It moves them between memory, a binary stream and an XML element. The
 * binary writer and the static reader must keep the same field order and sizes. The XML saver
 * writes one child element per field, and LoadFromXml reads those back by name.
 */
#region using directives

using System;
using System.Globalization;
using System.IO;
using System.Xml;

#endregion

namespace PrintEngine.LabelPartsDB
{
    public class DefaultPrinterPartAdjustment : PrintTimePartAdjustmentBase
    {
        #region public consts

        #region xml

        /// <summary>
        /// Unique element name within the parts database
        /// </summary>
        public const String DEFAULT_PRINTER_PART_ADJUSTMENTS_NODE = "DefaultPrinterPartAdjustments";
        /// <summary>
        /// Child element name, a sub element of "DefaultPrinterPartAdjustments".
        /// </summary>
        public const String DEFAULT_PRINTER_PART_ADJUSTMENT_NODE = "DefaultPrinterPartAdjustment";

        #endregion

        #endregion

        #region public fields

        public double Rotation;
        public string YNumber;

        #endregion

        #region constructors

        public DefaultPrinterPartAdjustment()
        {
        }

        /// <summary>
        /// Fields missing from the node keep their default values.
        /// </summary>
        public DefaultPrinterPartAdjustment(XmlNode xmlNode)
        {
            LoadFromXml(xmlNode);
        }

        #endregion
        
        #region public Read, Write and Load methods

        /// <summary>
        /// Layout is length-prefixed YNumber, 16 raw Guid bytes, length-prefixed PartName, the two
        /// adjustments, then Rotation as an 8-byte double.
        /// ReadOptimizedDefaultPrinterPartAdjustment reads in exactly this order, so reordering or
        /// retyping a field here breaks reading. BinaryWriter.Write(string) throws on null, so
        /// YNumber and PartName must be set before writing.
        /// </summary>
        public void WriteOptimizedDefaultPrinterPartAdjustment(BinaryWriter binaryWriter)
        {
            binaryWriter.Write(YNumber);
            var guidAsBytes = PartId.ToByteArray();
            binaryWriter.Write(guidAsBytes);
            binaryWriter.Write(PartName);
            binaryWriter.Write(HorizontalAdjustment);
            binaryWriter.Write(VerticalAdjustment);
            binaryWriter.Write(Rotation);
        }

        public static DefaultPrinterPartAdjustment ReadOptimizedDefaultPrinterPartAdjustment(BinaryReader binaryReader)
        {
            var printerPartAdjustment = new DefaultPrinterPartAdjustment();
            printerPartAdjustment.YNumber = binaryReader.ReadString();
            // Exactly 16 bytes, matching the length of the array written by ToByteArray.
            var guidAsBytes = binaryReader.ReadBytes(16);
            printerPartAdjustment.PartId = new Guid(guidAsBytes);
			printerPartAdjustment.PartName = binaryReader.ReadString();
			// Both adjustments are read as 4-byte integers, so the writer must emit 4-byte values
			// for Rotation to line up after them.
			printerPartAdjustment.HorizontalAdjustment = binaryReader.ReadInt32();
			printerPartAdjustment.VerticalAdjustment = binaryReader.ReadInt32();
			printerPartAdjustment.Rotation = binaryReader.ReadDouble();
            return printerPartAdjustment;
        }

        public void SaveDefaultPrinterPartAdjustmentToXml(XmlDocument xmlDoc, XmlNode parentNode)
        {
            var xmlNode = xmlDoc.CreateElement(DEFAULT_PRINTER_PART_ADJUSTMENT_NODE);

            //-- for some reason xml is not able to be manipulated unless it has an inner text (below I added more children)
            // this seemed to fix the issue 
            xmlNode.InnerText = YNumber;
            
            // The element holds the YNumber as text followed by these child elements. LoadFromXml
            // reads only the named children, so the leading text is ignored on load.
            var childNode = xmlDoc.CreateElement("YNumber");
            childNode.InnerText = YNumber;
            xmlNode.AppendChild(childNode);
            
            childNode = xmlDoc.CreateElement("PartId");
            // Uses the default hyphenated Guid format, which the Guid string constructor in
            // LoadFromXml parses back.
            childNode.InnerText = PartId.ToString();
            xmlNode.AppendChild(childNode);
			            
            childNode = xmlDoc.CreateElement("PartName");
            childNode.InnerText = PartName;
            xmlNode.AppendChild(childNode);
            
            childNode = xmlDoc.CreateElement("HorizontalAdjustment");
            // Invariant culture gives a locale-free number that XmlConvert.ToInt32 reads back on
            // any machine, e.g. -12 is written as "-12".
            childNode.InnerText = HorizontalAdjustment.ToString(CultureInfo.InvariantCulture);
            xmlNode.AppendChild(childNode);
            
            childNode = xmlDoc.CreateElement("VerticalAdjustment");
            childNode.InnerText = VerticalAdjustment.ToString(CultureInfo.InvariantCulture);
            xmlNode.AppendChild(childNode);
            
            childNode = xmlDoc.CreateElement("Rotation");
            childNode.InnerText = Rotation.ToString(CultureInfo.InvariantCulture);
            xmlNode.AppendChild(childNode);

            parentNode.AppendChild(xmlNode);
        }

        /// <summary>
        /// Each child is optional: a missing one leaves the current value, while text that does not
        /// parse as a Guid or number throws.
        /// </summary>
        public void LoadFromXml(XmlNode node)
        {
            var childNode = node.SelectSingleNode("./YNumber");
            if (childNode != null)
            {
                YNumber = childNode.InnerText;
            }
            childNode = node.SelectSingleNode("./PartId");
            if (childNode != null)
            {
                PartId = new Guid(childNode.InnerText);
            }
            childNode = node.SelectSingleNode("./PartName");
            if (childNode != null)
            {
                PartName = childNode.InnerText;
            }
            childNode = node.SelectSingleNode("./HorizontalAdjustment");
			if (childNode != null)
			{
				HorizontalAdjustment = XmlConvert.ToInt32(childNode.InnerText);
			}
            childNode = node.SelectSingleNode("./VerticalAdjustment");
            if (childNode != null)
            {
                VerticalAdjustment = XmlConvert.ToInt32(childNode.InnerText);
            }
            childNode = node.SelectSingleNode("./Rotation");
            if (childNode != null)
            {
                Rotation = XmlConvert.ToDouble(childNode.InnerText);
            }
        }

        #endregion
    }
}
