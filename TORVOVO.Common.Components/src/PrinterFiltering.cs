// Written for the build: filters for printer lists (print page, batch print, network printers, manage parts). The supported
// printers file lists <PrinterType ID="guid" Name="..."/> elements; like PrinterServicesWrapper, a
// relative path is resolved against this assembly's folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using TORVOVO.Presentation;

namespace TORVOVO.Common.Components
{
    public static class FilteringPrinters
    {
        private const string DefaultSupportedPrintersFile = "supportedprinters.xml";

        /// <summary>The printers whose type is listed in the file; all of them when the file is absent.</summary>
        public static List<PrinterComboBoxModel> GetSupportedPrinters(List<PrinterComboBoxModel> printers, string supportedPrintersFile)
        {
            var document = LoadSupportedPrinters(supportedPrintersFile);
            if (document == null)
            {
                return printers.ToList();
            }
            var ids = new HashSet<Guid>(document.Descendants("PrinterType")
                .Select(e => (string)e.Attribute("ID"))
                .Where(id => Guid.TryParse(id, out _))
                .Select(Guid.Parse));
            return printers.Where(p => ids.Contains(p.PrinterId)).ToList();
        }

        /// <summary>The names of the printer types in the supported printers file.</summary>
        public static List<string> GetSupportedPrinterNames()
        {
            var document = LoadSupportedPrinters(DefaultSupportedPrintersFile);
            if (document == null)
            {
                return new List<string>();
            }
            return document.Descendants("PrinterType")
                .Select(e => (string)e.Attribute("Name"))
                .Where(n => !string.IsNullOrEmpty(n))
                .ToList();
        }

        /// <summary>Removes the direct (driverless) printers whose model also has a Windows driver in the list.</summary>
        public static void RemovePrintersThatHaveWindowsDriver(List<PrinterComboBoxModel> printers)
        {
            var driverModels = new HashSet<string>(printers.Where(p => !p.IsDirectPrinter && p.DriverName != null).Select(p => p.DriverName), StringComparer.OrdinalIgnoreCase);
            printers.RemoveAll(p => p.IsDirectPrinter && p.DriverName != null && driverModels.Contains(p.DriverName));
        }

        /// <summary>Removes the "No Printer" and "Print to File" entries; returns the same list.</summary>
        public static List<PrinterComboBoxModel> RemoveSpecialPrinters(List<PrinterComboBoxModel> printers)
        {
            printers.RemoveAll(p => p.PrinterId == PrinterComboBoxModel.NOPRINTER_GUID || p.IsPrintToFilePrinter());
            return printers;
        }

        private static XDocument LoadSupportedPrinters(string file)
        {
            if (string.IsNullOrEmpty(file))
            {
                return null;
            }
            var path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), file);
            return File.Exists(path) ? XDocument.Load(path) : null;
        }
    }
}
