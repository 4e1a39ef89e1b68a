using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace PrintEngine.LabelPartsDB
{
    /// <summary>
    /// Class that encapsulates the <see cref="PartSensorType"/>, Margins, Width and Height.
    /// </summary>
    public class PrinterAdjustment : ICloneable
    {
        /// <summary>
        /// Written at the head of each binary record. The reader consumes it but does not check it.
        /// </summary>
        private const string RecordId = "PA-1";

        /// <summary>
        /// Default ctor.
        /// </summary>
        public PrinterAdjustment()
        {
        }

        /// <summary>
        /// Copy ctor.
        /// </summary>
        public PrinterAdjustment(PrinterAdjustment adj)
        {
            if (adj == null) throw new ArgumentNullException("adj");
            Driver = adj.Driver;
            Width = adj.Width;
            Height = adj.Height;
            MarginLeft = adj.MarginLeft;
            MarginTop = adj.MarginTop;
            GapVertical = adj.GapVertical;
            GapHorizontal = adj.GapHorizontal;
            SensorType = adj.SensorType;
        }

        /// <summary>
        /// The driver affected by the adjustment. Must be the GUID string.
        /// </summary>
        public string Driver { get; set; }

        /// <summary>
        /// The label width.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// The label height.
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// The left margin adjusment.
        /// </summary>
        public int MarginLeft { get; set; }

        /// <summary>
        /// The top margin adjustment.
        /// </summary>
        public int MarginTop { get; set; }

        /// <summary>
        /// The Vertical gap adjustment.
        /// </summary>
        public int GapVertical { get; set; }

        /// <summary>
        /// The Horizontal gap adjustment.
        /// </summary>
        public int GapHorizontal { get; set; }

        /// <summary>
        /// The <see cref="PartSensorType"/> Adjustment.
        /// </summary>
        public PartSensorType? SensorType { get; set; }

        /// <summary>
        /// True if any numeric field is non-zero or a sensor type is set. An all-zero adjustment is
        /// neither written to XML nor written with data in the binary record.
        /// </summary>
        public bool HasAdjustmentsToSave 
        { 
            get
                {
                    if (Width != 0 || Height != 0 || MarginLeft != 0 ||
                        MarginTop != 0 || GapVertical != 0 || GapHorizontal != 0 ||
                        SensorType != null)
                        return true;
                    return false;
                }

        }


        /// <summary>
        /// Saves this to Xml.
        /// </summary>
        public void SaveToXml(XmlDocument xmlDoc, XmlNode parentNode)
        {
            // Don't bother to serialize it if this Adjustment does nothing (i.e., has no fields to adjust)
            if (!HasAdjustmentsToSave)
                return;
            // Start Creating Element
            XmlElement elementNode = xmlDoc.CreateElement("PrinterAdjustment");

            // The driver ID
            XmlAttribute attr = xmlDoc.CreateAttribute("Driver");
            attr.Value = Driver;
            elementNode.Attributes.Append(attr);

            XmlElement childElement = xmlDoc.CreateElement("Width");
            childElement.InnerText = Width.ToString(CultureInfo.InvariantCulture);
            elementNode.AppendChild(childElement);

            childElement = xmlDoc.CreateElement("Height");
            childElement.InnerText = Height.ToString(CultureInfo.InvariantCulture);
            elementNode.AppendChild(childElement);

            childElement = xmlDoc.CreateElement("MarginLeft");
            childElement.InnerText = MarginLeft.ToString(CultureInfo.InvariantCulture);
            elementNode.AppendChild(childElement);

            childElement = xmlDoc.CreateElement("MarginTop");
            childElement.InnerText = MarginTop.ToString(CultureInfo.InvariantCulture);
            elementNode.AppendChild(childElement);

            childElement = xmlDoc.CreateElement("GapVertical");
            childElement.InnerText = GapVertical.ToString(CultureInfo.InvariantCulture);
            elementNode.AppendChild(childElement);

            childElement = xmlDoc.CreateElement("GapHorizontal");
            childElement.InnerText = GapHorizontal.ToString(CultureInfo.InvariantCulture);
            elementNode.AppendChild(childElement);

            if (SensorType != null)
            {
                childElement = xmlDoc.CreateElement("SensorType");
                childElement.InnerText = SensorType.ToString();
                elementNode.AppendChild(childElement);
            }

            parentNode.AppendChild(elementNode);
        }

        public void WriteOptimizedPartsDbRecords(BinaryWriter binaryWriter)
        {
            // The id and the flag are always written, so a reader keeps its place in the stream
            // even when the adjustment is empty.
            binaryWriter.Write(RecordId);
            // Do not serialize if there's no adjustment set in the record
            if (!HasAdjustmentsToSave)
            {
                // Still have to write out a record marker
                binaryWriter.Write(false);
                return;
            }
            // It has values, so write out a record marker and serialize
            binaryWriter.Write(true);
            // A null Driver throws here, because BinaryWriter cannot write a null string.
            binaryWriter.Write(Driver);
            binaryWriter.Write(Width);
            binaryWriter.Write(Height);
            binaryWriter.Write(MarginLeft);
            binaryWriter.Write(MarginTop);
            binaryWriter.Write(GapVertical);
            binaryWriter.Write(GapHorizontal);
            // A sbyte with value -2 if SensorType null
            if (SensorType != null)
            {
                // The sensor type is cast to a signed byte, so its enum values must fit in
                // -128..127 and must not be -2, which marks null.
                binaryWriter.Write((SByte)SensorType);
            }
            else
            {
                binaryWriter.Write((SByte)(-2));
            }
        }

        /// <summary>
        /// Loads this adjustment record from Xml.
        /// </summary>
        /// <param name="node">The Xml node to parse for loading this.</param>
        public void LoadFromXml(XmlNode node)
        {
            // Elements that are missing leave the current values as they are. A missing SensorType
            // element always clears the sensor type.
            Driver = node.Attributes["Driver"].Value;
            var childNode = node.SelectSingleNode(@"./Width");
            if (childNode != null) Width = Int32.Parse(childNode.InnerText, CultureInfo.InvariantCulture);
            childNode = node.SelectSingleNode(@"./Height");
            if (childNode != null) Height = Int32.Parse(childNode.InnerText, CultureInfo.InvariantCulture);
            childNode = node.SelectSingleNode(@"./MarginLeft");
            if (childNode != null) MarginLeft = Int32.Parse(childNode.InnerText, CultureInfo.InvariantCulture);
            childNode = node.SelectSingleNode(@"./MarginTop");
            if (childNode != null) MarginTop = Int32.Parse(childNode.InnerText, CultureInfo.InvariantCulture);
            childNode = node.SelectSingleNode(@"./GapVertical");
            if (childNode != null) GapVertical = Int32.Parse(childNode.InnerText, CultureInfo.InvariantCulture);
            childNode = node.SelectSingleNode(@"./GapHorizontal");
            if (childNode != null) GapHorizontal = Int32.Parse(childNode.InnerText, CultureInfo.InvariantCulture);

            childNode = node.SelectSingleNode(@"./SensorType");
            if (childNode != null) SensorType = (PartSensorType)Enum.Parse(typeof(PartSensorType), childNode.InnerText);
            else SensorType = null;
        }

        public void ReadOptimizedPartsDbRecords(BinaryReader binaryReader)
        {
            // Read the PA-1 record key, then determine if there's data
            var recordId = binaryReader.ReadString();
            Boolean hasData = binaryReader.ReadBoolean();
            // An empty record leaves every field at its previous value rather than resetting it.
            if (hasData == false)
            {
                return;
            }
            // It has data, so start reading in the PrinterAdjustment record
            Driver = binaryReader.ReadString();
            Width = binaryReader.ReadInt32();
            Height = binaryReader.ReadInt32();
            MarginLeft = binaryReader.ReadInt32();
            MarginTop = binaryReader.ReadInt32();
            GapVertical = binaryReader.ReadInt32();
            GapHorizontal = binaryReader.ReadInt32();
            // Make sure it's really null if the value read was -2
            int result = binaryReader.ReadSByte();

            if (result == -2)
            {
                SensorType = null;
            }
            else
            {
                SensorType = (PartSensorType?)result;
            }
        }


        /// <summary>
        /// Creates a copy of this <see cref="PrinterAdjustment"/>.
        /// </summary>
        /// <remarks>Use the copy ctor, this method will be removed</remarks>
        [Obsolete("The PrinterAdjustment Clone() method is obsolete, use the copy constructor instead.")]
        public object Clone()
        {
            return new PrinterAdjustment(this);
        }
    }
}
