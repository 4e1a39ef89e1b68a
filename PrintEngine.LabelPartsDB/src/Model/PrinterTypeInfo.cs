// The printer types and part families of the parts database (PrinterType and PartFamily elements).
using System;
using System.IO;
using System.Xml;

namespace PrintEngine.LabelPartsDB
{
    /// <summary>
    /// A printer model the parts are made for, e.g. &lt;PrinterType ID="{...}" Name="BBP33"/&gt;.
    /// </summary>
    [Serializable]
    public class PrinterTypeInfo
    {
        /// <summary>
        /// Tag written ahead of each binary record. The reader reads it back but does not check it.
        /// </summary>
        private const string RecordId = "PT-1";

        public PrinterTypeInfo()
        {
        }

        public PrinterTypeInfo(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Defaults to true, as LoadFromXml also does when the attribute is absent.
        /// </summary>
        public bool CanPrintMonochrome { get; set; } = true;

        public bool CanPrintSpotColor { get; set; }

        public bool CanPrintFullColor { get; set; }

        public void LoadFromXml(PartsDatabase partsDatabase, XmlNode node)
        {
            Id = XmlRead.Guid(node, "ID");
            Name = XmlRead.Text(node, "Name");
            // An absent attribute counts as true, so files without it leave monochrome printing
            // on. A present one is read as a boolean.
            CanPrintMonochrome = XmlRead.Text(node, "CanPrintMonochrome") == null || XmlRead.Bool(node, "CanPrintMonochrome");
            CanPrintSpotColor = XmlRead.Bool(node, "CanPrintSpotColor");
            CanPrintFullColor = XmlRead.Bool(node, "CanPrintFullColor");
        }

        public void SaveToXml(XmlDocument xmlDoc, XmlNode parentNode)
        {
            var element = xmlDoc.CreateElement("PrinterType");
            XmlRead.SetAttribute(xmlDoc, element, "ID", Id.ToString("B"));
            XmlRead.SetAttribute(xmlDoc, element, "Name", Name);
            // XmlConvert writes "true" or "false" in lower case, whatever the current culture.
            XmlRead.SetAttribute(xmlDoc, element, "CanPrintMonochrome", XmlConvert.ToString(CanPrintMonochrome));
            XmlRead.SetAttribute(xmlDoc, element, "CanPrintSpotColor", XmlConvert.ToString(CanPrintSpotColor));
            XmlRead.SetAttribute(xmlDoc, element, "CanPrintFullColor", XmlConvert.ToString(CanPrintFullColor));
            parentNode.AppendChild(element);
        }

        /// <summary>
        /// Layout is the tag, a 16-byte id, a length-prefixed name, then three booleans.
        /// ReadOptimizedPartsDbRecords must read them in this same order.
        /// </summary>
        public void WriteOptimizedPartsDbRecords(BinaryWriter binaryWriter)
        {
            binaryWriter.Write(RecordId);
            binaryWriter.Write(Id.ToByteArray());
            // A null name is written as empty and reads back as "".
            binaryWriter.Write(Name ?? string.Empty);
            binaryWriter.Write(CanPrintMonochrome);
            binaryWriter.Write(CanPrintSpotColor);
            binaryWriter.Write(CanPrintFullColor);
        }

        public void ReadOptimizedPartsDbRecords(BinaryReader binaryReader)
        {
            // Skips the tag without checking it, so the reader must already stand at the start of
            // a PT-1 record.
            binaryReader.ReadString();
            Id = new Guid(binaryReader.ReadBytes(16));
            Name = binaryReader.ReadString();
            CanPrintMonochrome = binaryReader.ReadBoolean();
            CanPrintSpotColor = binaryReader.ReadBoolean();
            CanPrintFullColor = binaryReader.ReadBoolean();
        }

        /// <summary>
        /// Returns null while Name is unset.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// A family of parts (die-cut, continuous, ...), e.g. &lt;PartFamily ID="{...}" Name="Die-Cut"/&gt;.
    /// </summary>
    [Serializable]
    public class LabelFamilyInfo
    {
        /// <summary>
        /// Tag written ahead of each binary record, read back and skipped.
        /// </summary>
        private const string RecordId = "LF-1";

        /// <summary>
        /// These ids are fixed, so every database written gives these families the same ids.
        /// Changing one makes stored ids stop matching it.
        /// </summary>
        public static readonly Guid DieCutPartFamilyId = new Guid("5b0b2b8e-62c4-4b43-9d07-1f2c0a0d0001");
        public static readonly Guid ContinuousPartFamilyId = new Guid("5b0b2b8e-62c4-4b43-9d07-1f2c0a0d0002");
        public static readonly Guid RigidPartFamilyId = new Guid("5b0b2b8e-62c4-4b43-9d07-1f2c0a0d0003");
        public static readonly Guid RfidTagPartFamilyId = new Guid("5b0b2b8e-62c4-4b43-9d07-1f2c0a0d0004");

        public LabelFamilyInfo()
        {
        }

        public LabelFamilyInfo(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The name shown to the user.
        /// </summary>
        public string DisplayName
        {
            get { return Name; }
        }

        public void LoadFromXml(PartsDatabase partsDatabase, XmlNode node)
        {
            Id = XmlRead.Guid(node, "ID");
            Name = XmlRead.Text(node, "Name");
        }

        public void SaveToXml(XmlDocument xmlDoc, XmlNode parentNode)
        {
            var element = xmlDoc.CreateElement("PartFamily");
            XmlRead.SetAttribute(xmlDoc, element, "ID", Id.ToString("B"));
            XmlRead.SetAttribute(xmlDoc, element, "Name", Name);
            parentNode.AppendChild(element);
        }

        /// <summary>
        /// Layout is the tag, a 16-byte id, then a length-prefixed name. A null name is written as
        /// empty.
        /// </summary>
        public void WriteOptimizedPartsDbRecords(BinaryWriter binaryWriter)
        {
            binaryWriter.Write(RecordId);
            binaryWriter.Write(Id.ToByteArray());
            binaryWriter.Write(Name ?? string.Empty);
        }

        public void ReadOptimizedPartsDbRecords(BinaryReader binaryReader)
        {
            // Skips the tag without checking it. The fields follow in the order
            // WriteOptimizedPartsDbRecords writes them.
            binaryReader.ReadString();
            Id = new Guid(binaryReader.ReadBytes(16));
            Name = binaryReader.ReadString();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
