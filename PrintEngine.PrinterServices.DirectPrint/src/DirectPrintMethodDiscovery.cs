/*
 * Lists and refreshes direct-print printers, and creates the per-printer information and
 * interaction objects, all through one lazily created Interface instance. RefreshInstalledPrinters
 * starts enumeration over USB or other connections. InstalledPrinters reads names back from the
 * Interface. FreshenInstalledPrinters splits a list of known printers into existing, added and
 * removed sets. CreatePrinterInformation and CreateIPrintMethodInteraction give the same Interface
 * to the objects they build, so those objects query through the instance this class enumerates
 * with.
 */
using System;
using System.Collections.Generic;
using PrintEngine.Common.Framework;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.DirectPrintInterface;
using PrintEngine.Logging;

namespace PrintEngine.PrinterServices.DirectPrint
{
    public class DirectPrintMethodDiscovery : IPrintMethodDiscovery
    {
        public DirectPrintMethodDiscovery()
        {
            _printerListUpdatedNotice = null;
        }

        /// <summary>
        /// Callback slot that callers can set and read; nothing in this class invokes it.
        /// </summary>
        PrinterListUpdated _printerListUpdatedNotice;
        public PrinterListUpdated PrinterListUpdated
        {
            get
            {
                return _printerListUpdatedNotice;
            }
            set
            {
                _printerListUpdatedNotice = value;
            }
        }

        /// <summary>
        /// Asks the Interface for the names on every read; nothing is cached here.
        /// </summary>
        public List<PrinterNameWithContext> InstalledPrinters
        {
            get
            {
                return DirectPrintInterface.GetSyranexDirectPrintPrinternames();
            }
        }

        private Interface _directPrintInterface;

        /// <summary>
        /// Created on first access and then reused, so every object this class builds shares a
        /// single Interface.
        /// </summary>
        public Interface DirectPrintInterface
        {
            get
            {
                if (_directPrintInterface == null)
                {
                    _directPrintInterface = new Interface();
                }

                return _directPrintInterface;
            }
        }

        public void RefreshInstalledPrinters(PrinterConnections printerConnections,
            RefreshInstalledPrintersMode refreshMode, Dictionary<string, object> options)
        {
            // Every refresh mode except EnumPrintersOnly tells the enumeration to send PJL
            // commands; EnumPrintersOnly passes false.
            bool bSendPJLCommand = (RefreshInstalledPrintersMode.EnumPrintersOnly != refreshMode) ? true : false;

            // A value under this key that is not a bool is logged at debug level and otherwise
            // ignored.
            if (options != null && options.ContainsKey("IncludeMetadataPrintersOffline"))
            {
                try
                {
                    bool includeMetadataPrintersOffline = (bool)options["IncludeMetadataPrintersOffline"];
                }
                catch(Exception ex)
                {
                    ProxyLogger.Instance.Debug(ex);
                }
            }

            // Only PC_DirectUsb uses the USB enumeration; every other connection type goes to the
            // general enumeration.
            if (printerConnections == PrinterConnections.PC_DirectUsb)
            {
                DirectPrintInterface.EnumSyranexDirectPrintUsbPrinters(bSendPJLCommand);
            }
            else
            {
                DirectPrintInterface.EnumSyranexDirectPrintPrinters(bSendPJLCommand);
            }
        }
        /// <summary>
        /// This print method has no default printer, so callers always get null.
        /// </summary>
        public string GetDefaultPrinterName()
        {
            return null;
        }

        /// <summary>
        /// Returns null when LoadPrinterInformation reports failure, so callers must check the
        /// result. The information object gets the shared Interface first because it reads printer
        /// data only through an Interface it was given.
        /// </summary>
        public PrinterInformation CreatePrinterInformation(string printerName, string serialNumber)
        {
            PrinterInformation printerInformation = new PrinterInformation();
            DirectPrintMethodInformation directPrintMethodInformation = new DirectPrintMethodInformation();
            directPrintMethodInformation.SetDirectPrintInterface(DirectPrintInterface);

            if (!printerInformation.LoadPrinterInformation(printerName, serialNumber, directPrintMethodInformation))
            {
                printerInformation = null;
            }
            return printerInformation;
        }

        /// <summary>
        /// Gives the new object the shared Interface; without it, every query on that object would
        /// fail.
        /// </summary>
        public IPrintMethodInteraction CreateIPrintMethodInteraction()
        {
            DirectPrintMethodInteraction DirectPrintMI = new DirectPrintMethodInteraction();
            DirectPrintMI.SetDirectPrintInterface(DirectPrintInterface);

            return DirectPrintMI;
        }
        public void AddPrinterWithoutHostname(string printerName, string ipAddress, string SyranexInstalledDirectPrintersXMLFilePath)
        {
            DirectPrintInterface.AddPrinterWithoutHostnameToXmlFile(printerName, ipAddress, SyranexInstalledDirectPrintersXMLFilePath);
        }

        /// <summary>
        /// discoveryOptions must not be null, because ContainsKey is called on it directly. A
        /// missing key, or a value that is not a bool, leaves includeMetadataPrintersOffline false.
        /// The three out lists come straight from the Interface.
        /// </summary>
        public void FreshenInstalledPrinters(string discoveryProviderName, Dictionary<string, object> discoveryOptions, List<PrinterNameWithContext> allKnownPrinters,
            out List<PrinterNameWithContext> existing, out List<PrinterNameWithContext> added, out List<PrinterNameWithContext> removed)
        {
            bool includeMetadataPrintersOffline = false;
            if (discoveryOptions.ContainsKey("IncludeMetadataPrintersOffline"))
            {
                try
                {
                    includeMetadataPrintersOffline = (bool)discoveryOptions["IncludeMetadataPrintersOffline"];
                }
                catch (Exception)
                {
                    includeMetadataPrintersOffline = false;
                }
            }

            DirectPrintInterface.FreshenInstalledPrinters(discoveryProviderName, allKnownPrinters, out existing, out added, out removed, includeMetadataPrintersOffline);
        }

        public void AddMetadataPrinter(string discoveryProviderName, PrinterNameWithContext printerNameWithContext)
        {
            DirectPrintInterface.AddMetadataPrinter(discoveryProviderName, printerNameWithContext);
        }
    }
}
