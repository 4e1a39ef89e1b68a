// The default part position adjustments per printer model (DefaultPrinterPartAdjustment.xml beside
// the main parts database).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using PrintEngine.Common.PartsDb;

namespace PrintEngine.LabelPartsDB
{
    /// <summary>
    /// Reads
    /// &lt;DefaultPrinterPartAdjustments&gt;&lt;Printer Name="..." [Connection="Direct|Driver"]&gt;
    /// &lt;DefaultPrinterPartAdjustment&gt;...&lt;/DefaultPrinterPartAdjustment&gt;&lt;/Printer&gt;...
    /// and answers the adjustment for a printer and a Y number.
    /// </summary>
    public class DefaultPrinterPartAdjustmentsDatabase
    {
        private const string PrinterNode = "Printer";
        private const string DirectConnection = "Direct";
        private const string DriverConnection = "Driver";

        /// <summary>
        /// Keys compare without regard to case, so printers that differ only in case share one
        /// list. A key is the printer name alone, or name|connection when the Printer element has a
        /// Connection attribute (see GetKey).
        /// </summary>
        private readonly Dictionary<string, List<DefaultPrinterPartAdjustment>> _adjustments =
            new Dictionary<string, List<DefaultPrinterPartAdjustment>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The adjustments by printer name; a printer listed for one connection only is keyed
        /// "name|Direct" or "name|Driver".
        /// </summary>
        public IDictionary<string, List<DefaultPrinterPartAdjustment>> Adjustments
        {
            get { return _adjustments; }
        }

        /// <summary>
        /// Loads the file; a missing file gives an empty database.
        /// </summary>
        public static DefaultPrinterPartAdjustmentsDatabase Load(string filePath)
        {
            var database = new DefaultPrinterPartAdjustmentsDatabase();
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                return database;
            }

            var xmlDoc = new XmlDocument();
            // FileShare.ReadWrite lets the file open even while another process holds it open for
            // writing.
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new XmlTextReader(stream))
            {
                // Stops the reader from fetching any external DTD or entity the file names, so
                // only the file itself is read.
                reader.XmlResolver = null;
                xmlDoc.Load(reader);
            }

            database.Load(xmlDoc);
            return database;
        }

        public void Load(XmlDocument xmlDoc)
        {
            _adjustments.Clear();
            var printerNodes = xmlDoc.SelectNodes("./" + DefaultPrinterPartAdjustment.DEFAULT_PRINTER_PART_ADJUSTMENTS_NODE + "/" + PrinterNode);
            foreach (XmlNode printerNode in printerNodes)
            {
                // A Printer without a Name attribute is keyed by the empty string, or by |Direct
                // or |Driver.
                var key = GetKey(printerNode.Attributes?["Name"]?.Value, printerNode.Attributes?["Connection"]?.Value);
                List<DefaultPrinterPartAdjustment> list;
                // Printer elements with the same key add to one list in file order. Find returns
                // the first match, so an earlier entry with the same Y number wins over a later
                // one.
                if (!_adjustments.TryGetValue(key, out list))
                {
                    list = new List<DefaultPrinterPartAdjustment>();
                    _adjustments.Add(key, list);
                }

                foreach (XmlNode node in printerNode.SelectNodes("./" + DefaultPrinterPartAdjustment.DEFAULT_PRINTER_PART_ADJUSTMENT_NODE))
                {
                    list.Add(new DefaultPrinterPartAdjustment(node));
                }
            }
        }

        public void SaveAs(string filePath)
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null));
            var root = xmlDoc.CreateElement(DefaultPrinterPartAdjustment.DEFAULT_PRINTER_PART_ADJUSTMENTS_NODE);
            xmlDoc.AppendChild(root);
            foreach (var item in _adjustments)
            {
                var printerElement = xmlDoc.CreateElement(PrinterNode);
                // Splits the key back into the Name and Connection attributes that Load combined.
                var parts = item.Key.Split('|');
                printerElement.SetAttribute("Name", parts[0]);
                if (parts.Length > 1)
                {
                    printerElement.SetAttribute("Connection", parts[1]);
                }

                root.AppendChild(printerElement);
                foreach (var adjustment in item.Value)
                {
                    adjustment.SaveDefaultPrinterPartAdjustmentToXml(xmlDoc, printerElement);
                }
            }

            xmlDoc.Save(filePath);
        }

        /// <summary>
        /// The adjustment listed for this printer (by its name, else by its parts database key)
        /// and Y number, or null.
        /// </summary>
        public DefaultPrinterPartAdjustment GetDefaultPrinterPartAdjustment(string printerName, string yNumber)
        {
            return Find(printerName, null, yNumber);
        }

        /// <summary>
        /// As GetDefaultPrinterPartAdjustment, preferring the entry listed for the direct or the
        /// driver connection of the printer.
        /// </summary>
        public DefaultPrinterPartAdjustment GetDefaultPrinterPartAdjustmentForDirectOrDriver(string printerName, bool isDirectPrinter, string yNumber)
        {
            // An entry keyed for this connection wins. Only when none matches is the entry without
            // a connection tried.
            return Find(printerName, isDirectPrinter ? DirectConnection : DriverConnection, yNumber)
                   ?? Find(printerName, null, yNumber);
        }

        private DefaultPrinterPartAdjustment Find(string printerName, string connection, string yNumber)
        {
            // A blank name or Y number never matches.
            if (string.IsNullOrWhiteSpace(printerName) || string.IsNullOrWhiteSpace(yNumber))
            {
                return null;
            }

            // The printer name is tried as given, then as its parts database key. A null key is
            // skipped by the check below.
            foreach (var name in new[] { printerName, PartsDbHelpers.GetThePartsDatabaseKeyForThisName(printerName) })
            {
                List<DefaultPrinterPartAdjustment> list;
                if (name != null && _adjustments.TryGetValue(GetKey(name, connection), out list))
                {
                    var adjustment = list.FirstOrDefault(a => string.Equals(a.YNumber, yNumber, StringComparison.OrdinalIgnoreCase));
                    if (adjustment != null)
                    {
                        return adjustment;
                    }
                }
            }

            return null;
        }

        private static string GetKey(string printerName, string connection)
        {
            // Example: ("X", "Direct") gives "X|Direct", while ("X", null) and ("X", "") both give
            // "X". A null name counts as empty.
            return string.IsNullOrEmpty(connection) ? (printerName ?? string.Empty) : (printerName ?? string.Empty) + "|" + connection;
        }
    }
}
