// Written for the build: the printer list behind a printer picker (print page, batch print,
// manage parts). It follows PrinterServicesWrapper.PrinterList through the caller's filter and
// finds the printer that a label file names.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TORVOVO.Presentation;

namespace TORVOVO.Common.Components
{
    public class PrinterListSource : IDisposable
    {
        /// <summary>
        /// This filter runs after the supported-printers filter and gets its result.
        /// </summary>
        private readonly Func<IEnumerable<PrinterComboBoxModel>, IEnumerable<PrinterComboBoxModel>> _getPrintersList;
        private readonly string _supportedPrintersFileName;
        private bool _offerPrintToFile;

        public PrinterListSource(PrinterServicesWrapper printerServicesWrapper,
            Func<IEnumerable<PrinterComboBoxModel>, IEnumerable<PrinterComboBoxModel>> getPrintersList,
            string supportedPrintersFileName = null)
        {
            PrinterServicesWrapper = printerServicesWrapper;
            _getPrintersList = getPrintersList;
            _supportedPrintersFileName = supportedPrintersFileName;
            PrintersList = new ObservableCollection<PrinterComboBoxModel>();
            if (PrinterServicesWrapper != null)
            {
                // Dispose removes this handler. Until then the wrapper's event keeps this object
                // alive.
                PrinterServicesWrapper.PrinterListChanged += OnPrinterListChanged;
            }
            UpdatePrintersList();
        }

        public PrinterServicesWrapper PrinterServicesWrapper { get; }

        public ObservableCollection<PrinterComboBoxModel> PrintersList { get; }

        /// <summary>Asks the printer services for the installed and discovered printers again.</summary>
        public void RefreshSource()
        {
            PrinterServicesWrapper?.RefreshPrinterServicesWrapper();
            UpdatePrintersList();
        }

        /// <summary>
        /// The listed printer with the given name (and driver, when both match); else one with that
        /// driver. Null when none fits.
        /// </summary>
        public PrinterComboBoxModel FindMatchingPrinter(string printerName, string driverName, bool isCurrentlyDefault = true)
        {
            var printers = PrintersList.ToList();
            // Names are compared without regard to case. When several printers share a name, the
            // one with the same driver wins, otherwise the first.
            var byName = printers.Where(p => string.Equals(p.PrinterName, printerName, StringComparison.OrdinalIgnoreCase)).ToList();
            var match = byName.FirstOrDefault(p => string.Equals(p.DriverName, driverName, StringComparison.OrdinalIgnoreCase))
                ?? byName.FirstOrDefault();
            // The driver-only fallback runs only when a driver name is given. With no name match
            // and no driver, the result is null.
            if (match == null && !string.IsNullOrEmpty(driverName))
            {
                match = printers.FirstOrDefault(p => string.Equals(p.DriverName, driverName, StringComparison.OrdinalIgnoreCase));
            }
            return match;
        }

        /// <summary>
        /// Lists "Print to File" while the printer model of the label file can print to a file
        /// without being connected.
        /// </summary>
        public void SetPrintToFileOptionForFile(LabelDesignFile labelDesignFile)
        {
            // The design printer is searched in the wrapper's full list, so a caller filter that
            // hides it does not remove the Print to File option.
            var designPrinter = labelDesignFile == null || PrinterServicesWrapper == null
                ? null
                : PrinterServicesWrapper.PrinterList.FirstOrDefault(p => string.Equals(p.DriverName, labelDesignFile.PrinterDriverName, StringComparison.OrdinalIgnoreCase));
            // When no design printer is found, the option is withdrawn and the entry removed.
            _offerPrintToFile = designPrinter != null && PrinterServicesWrapper.IsSupportOfflinePrintToFile(designPrinter);
            UpdatePrintToFileEntry();
        }

        public void Dispose()
        {
            if (PrinterServicesWrapper != null)
            {
                PrinterServicesWrapper.PrinterListChanged -= OnPrinterListChanged;
            }
        }

        private void OnPrinterListChanged(object sender, PrinterChangedEventArgs e)
        {
            UpdatePrintersList();
        }

        private void UpdatePrintersList()
        {
            // The list is copied once, so the filters below work on a snapshot of the wrapper's
            // list.
            IEnumerable<PrinterComboBoxModel> printers = PrinterServicesWrapper?.PrinterList.ToList() ?? new List<PrinterComboBoxModel>();
            if (_supportedPrintersFileName != null)
            {
                printers = FilteringPrinters.GetSupportedPrinters(printers.ToList(), _supportedPrintersFileName);
            }
            if (_getPrintersList != null)
            {
                printers = _getPrintersList(printers);
            }
            var list = printers.ToList();
            // The collection is updated in place instead of being replaced, so bound pickers keep
            // their item and selection. The Print to File entry is never removed here, because
            // UpdatePrintToFileEntry owns it. Membership is decided by Contains.
            foreach (var gone in PrintersList.Where(p => !p.IsPrintToFilePrinter() && !list.Contains(p)).ToList())
            {
                PrintersList.Remove(gone);
            }
            // New printers are appended at the end, so the order is not re-sorted.
            foreach (var added in list.Where(p => !PrintersList.Contains(p)))
            {
                PrintersList.Add(added);
            }
            // Runs after every refresh, so the Print to File entry matches the current file.
            UpdatePrintToFileEntry();
        }

        private void UpdatePrintToFileEntry()
        {
            var entry = PrintersList.FirstOrDefault(p => p.IsPrintToFilePrinter());
            if (_offerPrintToFile && entry == null)
            {
                // The entry is appended last, behind the real printers.
                PrintersList.Add(new PrinterComboBoxModel
                {
                    PrinterName = PrinterComboBoxModel.PRINTTOFILE_NAME,
                    DriverName = PrinterComboBoxModel.PRINTTOFILE_NAME,
                    PrinterId = PrinterComboBoxModel.PRINTTOFILE_GUID
                });
            }
            else if (!_offerPrintToFile && entry != null)
            {
                PrintersList.Remove(entry);
            }
        }
    }
}
