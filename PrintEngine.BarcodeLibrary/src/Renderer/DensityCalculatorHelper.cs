using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PrintEngine.UDF;

namespace PrintEngine.BarcodeLibrary.Renderer
{
    /// <summary>
    /// Barcode densities (module widths, in inches) that a printer can print exactly: whole
    /// numbers of its dots.
    /// </summary>
    public static class DensityCalculatorHelper
    {
        public const int DefaultPrinterDpi = 300;
        private const double MaximumDensity = 0.1;

        /// <summary>
        /// The densities of 1, 2, 3 ... dots (times the dot step) up to a tenth of an inch; with
        /// evenDotsOnly only even dot counts.
        /// </summary>
        public static double[] GetValidDensityOptions(int printerDpi, double dotStep, bool evenDotsOnly)
        {
            if (printerDpi <= 0)
                printerDpi = DefaultPrinterDpi;
            if (dotStep <= 0)
                dotStep = 1;
            var options = new List<double>();
            for (int n = 1; n * dotStep / printerDpi <= MaximumDensity + 1e-9; n++)
            {
                if (evenDotsOnly && n % 2 != 0)
                    continue;
                options.Add(Math.Round(n * dotStep / printerDpi, 6));
            }
            return options.ToArray();
        }

        /// <summary>
        /// The valid value nearest the value in the direction (1 up, -1 down, 0 nearest); index
        /// is its place in the list, or -1 (and the value returned) when there is none.
        /// </summary>
        public static double GetNearestValidValue(IList<double> validValues, double value, int direction, out int index)
        {
            index = -1;
            if (validValues == null || validValues.Count == 0)
                return value;
            const double tolerance = 1e-7;
            double best = value;
            for (int i = 0; i < validValues.Count; i++)
            {
                double candidate = validValues[i];
                bool allowed = direction > 0 ? candidate >= value - tolerance
                             : direction < 0 ? candidate <= value + tolerance
                             : true;
                if (!allowed)
                    continue;
                if (index == -1 || Math.Abs(candidate - value) < Math.Abs(best - value))
                {
                    best = candidate;
                    index = i;
                }
            }
            return best;
        }

        /// <summary>
        /// The resolution of a printer model from PrinterData.xml beside the program (a Dpi
        /// element in its PrinterType); 300 when the file or the value is not there.
        /// </summary>
        public static int GetDpiFromPrinterDataXml(string driverName)
        {
            try
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PrinterData.xml");
                if (string.IsNullOrEmpty(driverName) || !File.Exists(path))
                    return DefaultPrinterDpi;
                var type = XDocument.Load(path).Descendants("PrinterType")
                                    .FirstOrDefault(t => driverName.ToUpperInvariant().Contains(((string)t.Attribute("Name") ?? "\0").ToUpperInvariant()));
                var dpi = type?.Element("Dpi");
                return dpi != null && int.TryParse(dpi.Value, out int value) && value > 0 ? value : DefaultPrinterDpi;
            }
            catch (Exception ex) when (ex is IOException || ex is System.Xml.XmlException || ex is UnauthorizedAccessException)
            {
                return DefaultPrinterDpi;
            }
        }

        /// <summary>
        /// Snaps the density of every barcode of the design down to one the printer prints
        /// exactly (a printer dpi above 0 overrides the one looked up for the driver).
        /// </summary>
        public static void UpdateBarcodesToOptimumDensity(string printerDriverName, Design design, int printerDpi)
        {
            if (design == null)
                return;
            int dpi = printerDpi > 0 ? printerDpi : GetDpiFromPrinterDataXml(printerDriverName);
            foreach (var region in design.Regions)
            {
                foreach (var barcode in region.LabelEntities.OfType<BarcodeEntity>())
                {
                    var options = GetValidDensityOptions(dpi, 1, false);
                    double snapped = GetNearestValidValue(options, barcode.Density, -1, out int index);
                    if (index == -1)
                        snapped = options[0];
                    barcode.Density = snapped;
                }
            }
        }
    }
}
