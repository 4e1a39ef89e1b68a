/*
 * Stores the allowed label length range per printer, keyed by printer ID, ribbon type and number
 * of colour objects. PrinterLengthInfo reads and writes one PrinterLengthInfo element.
 * LabelLengthsDatabase reads a file or stream into an XmlDocument, checks the root element and
 * schema version, then builds one PrinterLengthInfo per element under LabelLengths. SaveAs writes
 * the same shape back out, and GetLengthInfoForPrinter returns the first entry matching all three
 * keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace PrintEngine.LabelPartsDB
{
    /// <summary>
    /// One row of the table: a length range for a single printer, ribbon type and colour object
    /// count. MinLength and MaxLength keep whatever unit the file stores; nothing here converts
    /// them.
    /// </summary>
    public class PrinterLengthInfo
    {
        public Guid PrinterId { get; set; }

        public double MinLength { get; set; }

        public double MaxLength { get; set; }

        public RibbonType RibbonType { get; set; }

        public NumberOfColorObjects NumberOfColorObjects { get; set; }

        public void LoadFromXml(XmlNode node)
        {
            LoadBasicData(this, node);
        }

        public void SaveToXml(XmlDocument xmlDoc, XmlNode parentNode)
        {
            XmlElement elementNode = xmlDoc.CreateElement("PrinterLengthInfo");

            XmlAttribute attr = xmlDoc.CreateAttribute("ID");
            // Format "B" writes the GUID in braces, a form XmlConvert.ToGuid accepts when the file
            // is read back.
            attr.Value = PrinterId.ToString("B");
            elementNode.Attributes.Append(attr);

            XmlElement childElement = xmlDoc.CreateElement("MaxLength");
            childElement.InnerText = MaxLength.ToString(System.Globalization.CultureInfo.InvariantCulture) ;
            elementNode.AppendChild(childElement);

            childElement = xmlDoc.CreateElement("MinLength");
            childElement.InnerText = MinLength.ToString(System.Globalization.CultureInfo.InvariantCulture);
            elementNode.AppendChild(childElement);

            childElement = xmlDoc.CreateElement("RibbonType");
            // Enums are stored by name and read back with Enum.Parse, which by default is
            // case-sensitive.
            childElement.InnerText = RibbonType.ToString();
            elementNode.AppendChild(childElement);

            childElement = xmlDoc.CreateElement("NumberOfColorObjects");
            childElement.InnerText = NumberOfColorObjects.ToString();
            elementNode.AppendChild(childElement);

            parentNode.AppendChild(elementNode);
        }

        /// <summary>
        /// The ID attribute and all four child elements must be present; a missing child leaves
        /// childNode null and the read that follows it throws.
        /// </summary>
        private void LoadBasicData(PrinterLengthInfo printerLengthInfo, XmlNode node)
        {
            printerLengthInfo.PrinterId = XmlConvert.ToGuid(node.Attributes["ID"].Value);
            var childNode = node.SelectSingleNode("./MaxLength");
            printerLengthInfo.MaxLength = XmlConvert.ToDouble(childNode.InnerText);

            childNode = node.SelectSingleNode("./MinLength");
            printerLengthInfo.MinLength = XmlConvert.ToDouble(childNode.InnerText);

            childNode = node.SelectSingleNode("./RibbonType");
            printerLengthInfo.RibbonType = (RibbonType)Enum.Parse(typeof(RibbonType), childNode.InnerText);

            childNode = node.SelectSingleNode("./NumberOfColorObjects");
            printerLengthInfo.NumberOfColorObjects = (NumberOfColorObjects)Enum.Parse(typeof(NumberOfColorObjects), childNode.InnerText);
        }
    }

    public class LabelLengthsDatabase
    {
        public List<PrinterLengthInfo> PrinterLengths { get; set; }

        public LabelLengthsDatabase()
        {
            PrinterLengths = new List<PrinterLengthInfo>();
        }

        /// <summary>
        /// Loads the database from the specified file location.
        /// </summary>
        /// <param name="uri">The URI.</param>
        public virtual void Load(string uri)
        {
            var xmlDoc = GetXmlDocument(uri);
            Load(xmlDoc);
        }

        /// <summary>
        /// Loads the database from a Stream.
        /// </summary>
        public virtual void Load(Stream stream)
        {
            var xmlDoc = GetXmlDocument(stream);
            Load(xmlDoc);
        }

        /// <summary>
        /// The list is cleared before validation, so a document that fails validation leaves the
        /// database empty rather than holding the previous entries.
        /// </summary>
        public void Load(XmlDocument xmlDoc)
        {
            PrinterLengths.Clear();

            ValidateFileStructure(xmlDoc);

            // Only PrinterLengthInfo elements directly under LabelLengths in the root element are
            // read; anything else in the document is ignored.
            var nodeList = xmlDoc.SelectNodes(@"./LabelLengthsDatabase/LabelLengths/PrinterLengthInfo");
            foreach (XmlNode node in nodeList)
            {
                var printerLengthInfo = new PrinterLengthInfo();
                printerLengthInfo.LoadFromXml(node);
                PrinterLengths.Add(printerLengthInfo);
            }
        }

        /// <summary>
        /// Saves the database to the specified file location.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        public virtual void SaveAs(string filePath)
        {
            // An empty path is rejected with the same ArgumentNullException as a null one.
            if (String.IsNullOrEmpty(filePath)) throw new ArgumentNullException("filePath");

            var xmlDoc = new XmlDocument();

            var xmlDeclaration = xmlDoc.CreateXmlDeclaration(@"1.0", @"UTF-8", null);
            xmlDoc.AppendChild(xmlDeclaration);

            var rootElementNode = xmlDoc.CreateElement(@"LabelLengthsDatabase");
            xmlDoc.AppendChild(rootElementNode);

            var attr = xmlDoc.CreateAttribute("FileSchemaVersion");
            attr.Value = "1.0";
            rootElementNode.Attributes.Append(attr);

            var labelLengthsNode = xmlDoc.CreateElement("LabelLengths");
            rootElementNode.AppendChild(labelLengthsNode);

            // Entries are written in list order, which is the order Load produced them in.
            foreach (var printerLengthInfo in PrinterLengths)
                printerLengthInfo.SaveToXml(xmlDoc, labelLengthsNode);

            XmlTextWriter xmlWriter = null;
            try
            {
                // Encoding.UTF8 writes a byte order mark. The writer is closed in the finally
                // block even when writing throws.
                xmlWriter = new XmlTextWriter(filePath, System.Text.Encoding.UTF8);
                xmlWriter.Formatting = System.Xml.Formatting.Indented;
                xmlDoc.WriteTo(xmlWriter);
                xmlWriter.Flush();
            }
            finally
            {
                if (xmlWriter != null)
                {
                    xmlWriter.Close();
                }
            }
        }

        private XmlDocument GetXmlDocument(string uri)
        {
            XmlDocument xmlDoc;
            // FileShare.ReadWrite lets the file be opened while another process holds it open for
            // writing.
            using (var stream = new FileStream(uri,
                                               FileMode.Open,
                                               FileAccess.Read,
                                               FileShare.ReadWrite))
            {
                xmlDoc = GetXmlDocument(stream);
            }
            return xmlDoc;
        }

        private XmlDocument GetXmlDocument(Stream stream)
        {
            var xmlDoc = new XmlDocument();
            using (var xmlReader = new XmlTextReader(stream))
            {
                // A null resolver stops the reader from fetching external DTDs or entities that
                // the document references.
                xmlReader.XmlResolver = null;
                xmlDoc.Load(xmlReader);
            }
            return xmlDoc;
        }

        private void ValidateFileStructure(XmlDocument xmlDoc)
        {
            var partsDbNode = xmlDoc.SelectSingleNode(@"./LabelLengthsDatabase");
            if (partsDbNode == null)
            {
                throw new InvalidDataException(Properties.Resources.InvalidDataException_InvalidFileFormat);
            }

            // The FileSchemaVersion attribute is required, and only "1.0" is accepted, compared
            // ordinally and ignoring case; any other version throws InvalidDataException.
            var schemaVer = partsDbNode.Attributes["FileSchemaVersion"].Value;
            if (String.Compare(schemaVer, "1.0", StringComparison.OrdinalIgnoreCase) != 0)
            {
                throw new InvalidDataException(Properties.Resources.InvalidDataException_UnsupportedFileFormat);
            }
        }

        /// <summary>
        /// A linear scan that returns the first entry matching all three keys, or null when none
        /// does; when rows are duplicated, the later ones are never returned.
        /// </summary>
        public PrinterLengthInfo GetLengthInfoForPrinter(Guid printerId, NumberOfColorObjects colorObjects, RibbonType ribbonType)
        {
            foreach (var printerLengthInfo in PrinterLengths)
            {
                if (printerLengthInfo.PrinterId == printerId
                    && printerLengthInfo.RibbonType == ribbonType
                    && printerLengthInfo.NumberOfColorObjects == colorObjects)
                    return printerLengthInfo;
            }
            return null;
        }
    }
}
