/*
 * Holds one part's offset for one named printer and round-trips it through a PRINTER_PART_PAIR XML
 * element. SaveToXml writes every field as a child element and LoadFromXml finds each child by the
 * same name, so a renamed element in one method must be renamed in the other. The part id, name
 * and the two offsets are set here but declared on the base class.
 */
using System;
using System.Globalization;
using System.Xml;

namespace PrintEngine.LabelPartsDB
{
    /// <summary>
    /// Moves a part on one named printer; Priority and IsSpecificPrinter are stored with it.
    /// </summary>
    public class PrinterPartAdjustment : PrintTimePartAdjustmentBase
    {
        public string PrinterName { get; set; }

        public int Priority { get; set; }

        public bool IsSpecificPrinter { get; set; }

        /// <summary>
        /// The copy constructor copies all stored values, IsSpecificPrinter included.
        /// </summary>
        public PrinterPartAdjustment(PrinterPartAdjustment adj)
        {
            // Fails fast on null rather than with a NullReferenceException on the first property
            // read.
            if (adj == null) throw new ArgumentNullException(@"adj");
            PartId = adj.PartId;
            PartName = adj.PartName;
            PrinterName = adj.PrinterName;
            HorizontalAdjustment = adj.HorizontalAdjustment;
            VerticalAdjustment = adj.VerticalAdjustment;
            Priority = adj.Priority;
            IsSpecificPrinter = adj.IsSpecificPrinter;
        }

        public PrinterPartAdjustment()
        {
        }

        /// <summary>
        /// Writes even when both offsets are zero, unlike PrinterAdjustment.SaveToXml, which skips
        /// all-zero records. The element is added to parentNode only after all its children are
        /// built.
        /// </summary>
        public void SaveToXml(XmlDocument xmlDoc, XmlNode parentNode)
        {
            XmlElement elementNode = xmlDoc.CreateElement("PRINTER_PART_PAIR");

            XmlElement childElement = xmlDoc.CreateElement("PartId");
            // Guid.ToString gives the hyphenated form, which new Guid(string) in LoadFromXml
            // parses back.
            childElement.InnerText = PartId.ToString();
            elementNode.AppendChild(childElement);

            childElement = xmlDoc.CreateElement("PartName");
            childElement.InnerText = PartName;
            elementNode.AppendChild(childElement);
            
            childElement = xmlDoc.CreateElement("PrinterName");
            childElement.InnerText = PrinterName;
            elementNode.AppendChild(childElement);

            childElement = xmlDoc.CreateElement("HorizontalAdjustment");
            // The invariant culture keeps the digits and minus sign readable by the invariant
            // Int32.Parse in LoadFromXml on any machine culture; for example, -15 is written as
            // "-15".
            childElement.InnerText = HorizontalAdjustment.ToString(CultureInfo.InvariantCulture);
            elementNode.AppendChild(childElement);

            childElement = xmlDoc.CreateElement("VerticalAdjustment");
            childElement.InnerText = VerticalAdjustment.ToString(CultureInfo.InvariantCulture);
            elementNode.AppendChild(childElement);

            childElement = xmlDoc.CreateElement("IsSpecificPrinter");
            childElement.InnerText = IsSpecificPrinter.ToString(CultureInfo.InvariantCulture);
            elementNode.AppendChild(childElement);

            // Written after IsSpecificPrinter, but LoadFromXml looks children up by name, so
            // element order does not matter.
            childElement = xmlDoc.CreateElement("Priority");
            childElement.InnerText = Priority.ToString(CultureInfo.InvariantCulture);
            elementNode.AppendChild(childElement);

            parentNode.AppendChild(elementNode);
        }

        /// <summary>
        /// The XPath queries are relative, so node must be the PRINTER_PART_PAIR element itself,
        /// not its parent. Nothing is reset first, so loading into a reused object keeps its old
        /// values for any element that is absent.
        /// </summary>
        public void LoadFromXml(XmlNode node)
        {
            var childNode = node.SelectSingleNode(@"./PartId");
            // Elements that are missing keep the current values. A malformed PartId or number
            // throws.
            if (childNode != null) PartId = new Guid(childNode.InnerText);
            childNode = node.SelectSingleNode(@"./PartName");
            if (childNode != null) PartName = childNode.InnerText;
            childNode = node.SelectSingleNode(@"./PrinterName");
            if (childNode != null) PrinterName = childNode.InnerText;
            childNode = node.SelectSingleNode(@"./HorizontalAdjustment");
            if (childNode != null) HorizontalAdjustment = Int32.Parse(childNode.InnerText, CultureInfo.InvariantCulture);
            childNode = node.SelectSingleNode(@"./VerticalAdjustment");
            if (childNode != null) VerticalAdjustment = Int32.Parse(childNode.InnerText, CultureInfo.InvariantCulture);
            childNode = node.SelectSingleNode(@"./IsSpecificPrinter");
            // Lower-cased first because XmlConvert accepts only "true"/"false"/"1"/"0", while
            // bool.ToString in SaveToXml writes "True"/"False".
            if (childNode != null) IsSpecificPrinter = XmlConvert.ToBoolean(childNode.InnerText.ToLowerInvariant());
            childNode = node.SelectSingleNode(@"./Priority");
            if (childNode != null) Priority = Int32.Parse(childNode.InnerText, CultureInfo.InvariantCulture);
        }
    }
}
