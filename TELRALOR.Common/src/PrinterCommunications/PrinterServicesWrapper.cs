/*
 * Keeps a set of J7300 printer models, drawn from direct-print and Windows-driver discovery, in
 * step with what the print engine and Windows report. The constructor registers both discovery
 * methods, refreshes connected printers and builds the first list. After that,
 * CheckInstalledPrinters polls Windows printer names, enumeration hints arrive through
 * FreshenDiscoveredDevices, and RefreshPrinterServicesWrapper re-runs a refresh; each path adds,
 * replaces or removes PrinterComboBoxModel entries in PrinterList. Writes to PrinterList take
 * _printerListLock, which is also registered with WPF binding, and
 * GetPrinterComboboxFromPrinterContext builds every model.
 */
using TELRALOR.Common.Extensions;
using TELRALOR.Common.Factories.Forms;
using TELRALOR.Common.Interfaces.PrinterCommunications;
using TELRALOR.Common.Objects.Events;
using Prism.Events;
using PrintEngine.Common.Framework;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.PrinterServices;
using PrintersDiscovery;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Data;
using TORVOVO.Presentation;
using PrintEngine.Common.Types;

namespace TELRALOR.Common.PrinterCommunications
{
    public class PrinterServicesWrapper : IPrinterServicesWrapper
    {
        #region Private Variables

        /// <summary>
        /// Used only to publish UsbPrinterUnpluggedEvent when a USB printer's model is dropped from
        /// PrinterList.
        /// </summary>
        private IEventAggregator EventAggregator { get; set; }

        /// <summary>
        /// Stays null until the first CheckInstalledPrinters call, and that null is how the method
        /// tells its first call from later ones.
        /// </summary>
        private HashSet<string> InstalledPrinterNames { get; set; }
        /// <summary>
        /// Print engine collection through which every refresh, lookup and metadata registration in
        /// this class goes.
        /// </summary>
        private Printers InstalledPrinters { get; set; } = new Printers();

        /// <summary>
        /// Kept in a field, so the delegate handed to Printers.StartGettingPrinterEnumerationHints
        /// stays referenced by this object.
        /// </summary>
        private Action<string, string> _printerEnumerationHintsDelegate = null;

        /// <summary>
        /// Whether two models for the same printer name can sit in the set together depends on
        /// PrinterComboBoxModel's equality, since the code removes by model and not by name.
        /// </summary>
        public HashSet<PrinterComboBoxModel> PrinterList { get; set; } = new HashSet<PrinterComboBoxModel>();   //Printer Names + PrintProviders
        /// <summary>
        /// Shared with WPF through EnableCollectionSynchronization; every add, remove and clear on
        /// PrinterList in this class runs under it.
        /// </summary>
        private readonly object _printerListLock = new object();

        /// <summary>
        /// Passed to every engine refresh. The constructor sets IgnoreDriversWithDirectPrintSupport
        /// and RefreshPrinterServicesWrapper overwrites IncludeMetadataPrintersOffline, so the last
        /// value written carries into refreshes started from other paths.
        /// </summary>
        private readonly Dictionary<string, object> _discoveryOptions = new Dictionary<string, object>();
        #endregion


        #region Constructor

        /// <summary>
        /// PrinterServicesWrapper constructor
        /// </summary>
        public PrinterServicesWrapper(IEventAggregator eventAggregator)
        {
            EventAggregator = eventAggregator;
            // Lets bound WPF views take the same lock, so PrinterList can be changed from
            // discovery callbacks rather than only from the UI thread.
            BindingOperations.EnableCollectionSynchronization(PrinterList, _printerListLock);

            _discoveryOptions["IgnoreDriversWithDirectPrintSupport"] = IgnoreDriversWithDirectPrintSupport.DoNotIgnore;

            // A static flag, so it applies to every ManualDeviceWatcher user in the process, not
            // just this instance.
            PrintersDiscovery.ManualDeviceWatcher.OverrideAvailabilityCheck = true;

            // If registration or the refresh throws, the error is only logged and
            // GeneratePrinterList still runs on whatever InstalledPrinters holds.
            try
            {
                InstalledPrinters.AddPrintMethodDiscovery("WINDOWS_DRIVER");
                InstalledPrinters.AddPrintMethodDiscovery("DIRECT_PRINT");

                InstalledPrinters.RefreshInstalledPrinters(_discoveryOptions, printerConnections: PrinterConnections.Connected);
            }
            catch (Exception e)
            {
                this.GetLogger().Error(e);
            }

            GeneratePrinterList();
        }
        #endregion

        /// <summary>
        /// Compares Windows' installed printer names with the stored set and runs a full refresh
        /// only when a name has appeared or vanished. Example: stored {A, B}, Windows now {B, C};
        /// adding C returns true, A is found missing and removed, the set becomes {B, C} and one
        /// refresh runs.
        /// </summary>
        public void CheckInstalledPrinters()
        {
            string[] installedPrintersFoundAtWindowsLevel;
            try
            {
                installedPrintersFoundAtWindowsLevel = PrinterSettings.InstalledPrinters.OfType<string>().ToArray();
            }
            catch (Exception e)
            {
                this.GetLogger().Error(e);
                // Returns without touching the stored names, so the next call still compares
                // against the last good baseline.
                return;
            }

            bool freshenNeeded = false;
            if (InstalledPrinterNames == null) //Nothing stored so this is first call:
            {
                // The first call only records the baseline; the constructor has already done a
                // refresh.
                InstalledPrinterNames = new HashSet<string>(installedPrintersFoundAtWindowsLevel);
                //Nothing else to do on the first (initial) check
            }
            else  //Not first call, find out what (if any) printers have been connected or disconnected since last time called:
            {
                foreach (string printer in installedPrintersFoundAtWindowsLevel)
                {
                    // HashSet.Add returns true only for names not yet stored, so this one call
                    // both detects and records a new printer.
                    if (InstalledPrinterNames.Add(printer))
                    {
                        freshenNeeded = true;
                    }
                }

                // ToList forces the lazy Except before ExceptWith changes the same set it would
                // otherwise still be reading.
                var printersMissing = InstalledPrinterNames.Except(installedPrintersFoundAtWindowsLevel).ToList();
                if (printersMissing.Any())
                {
                    freshenNeeded = true;
                    InstalledPrinterNames.ExceptWith(printersMissing);
                }

                if (freshenNeeded)
                {
                    try
                    {
                        InstalledPrinters.RefreshInstalledPrinters(_discoveryOptions, printerConnections: PrinterConnections.Connected);
                        // GeneratePrinterList only adds to PrinterList; models of vanished
                        // printers are removed only by a Refresh-mode
                        // RefreshPrinterServicesWrapper or by
                        // GeneratePrinterListFromAddedRemovedPrinters.
                        GeneratePrinterList();
                    }
                    catch (Exception e)
                    {
                        this.GetLogger().Error(e);
                    }
                }
            }
        }

        /// <summary>
        /// Logs and returns null when the engine lookup throws, so callers must handle a null
        /// printer.
        /// </summary>
        public IPrinter GetPrinterByName(string printerName)
        {
            try
            {
                return InstalledPrinters.GetPrinterInterface(printerName);
            }
            catch (Exception e)
            {
                this.GetLogger().Error(e);
                return null;
            }

        }
        
        public static void StartPrinterDiscoveryServices()
        {
            Printers.StartPrinterDiscoveryServices(null); //Pass in null in order to look for default network interface type(s)
        }

        /// <summary>
        /// Each hint carries a discovery system and provider name, which the stored delegate hands
        /// to FreshenDiscoveredDevices. The method returns true whenever the engine call does not
        /// throw.
        /// </summary>
        public bool StartGettingPrinterEnumerationHints()
        {
            _printerEnumerationHintsDelegate = (discoverySystemName, discoveryProviderName) =>
                                  {
                                      FreshenDiscoveredDevices(discoverySystemName, discoveryProviderName);
                                  };

            Printers.StartGettingPrinterEnumerationHints(_printerEnumerationHintsDelegate);
            return true;
        }

        /// <summary>
        /// Direct-print models come before Windows-driver ones. ToList runs the lazy ParsePrinters
        /// calls, with their engine calls and logging, before the lock is taken.
        /// </summary>
        private void GeneratePrinterList()
        {
            var directPrinters = ParsePrinters(InstalledPrinters.GetDiscoveredPrinterNames("DIRECT_PRINT"), true);
            var windowsPrinters = ParsePrinters(InstalledPrinters.GetDiscoveredPrinterNames("WINDOWS_DRIVER"), false);

            var printers = directPrinters.Concat(windowsPrinters).ToList();
            lock (_printerListLock)
            {
                foreach (var printer in printers)
                {
                    PrinterList.Add(printer);
                }
            }
        }

        /// <summary>
        /// An iterator, so nothing runs until enumerated. A name whose lookup or model build throws
        /// is logged and skipped, and the rest still yield.
        /// </summary>
        private IEnumerable<PrinterComboBoxModel> ParsePrinters(IEnumerable<string> printerNames, bool isDirectPrinters)
        {
            //Only returns J7300 printers
            foreach (string printerName in printerNames)
            {
                var addThisPrinter = false;
                PrinterComboBoxModel model = null;

                try
                {
                    PrintEngine.Common.Framework.DiscoveryAndCommunication.PrinterNameWithContext printerNameWithContext = InstalledPrinters.PrinterNameWithContextFromPrinterName(printerName);
                    // A null context gives null here, which is not "J7300", so it is skipped
                    // without building a model.
                    if(printerNameWithContext?.DriverName == "J7300")
                    {
                        model = GetPrinterComboBoxModel(printerNameWithContext, isDirectPrinters, out addThisPrinter);
                    }
                }
                catch (Exception e)
                {
                    this.GetLogger().Error($"Failed to add printer {printerName} to metadata cache.", e);
                }

                // Both checks matter: a J7300 Windows-driver printer on a USB location comes back
                // with addThisPrinter false.
                if(addThisPrinter && model != null)
                {
                    yield return model;
                }

                model = null;
            }
        }

        /// <summary>
        /// Builds the model, then for direct printers also registers a USB context in the engine's
        /// metadata provider when the device watcher lists a metadata printer of the same name. The
        /// registration step runs whether or not the model was kept.
        /// </summary>
        private PrinterComboBoxModel GetPrinterComboBoxModel(
            PrintEngine.Common.Framework.DiscoveryAndCommunication.PrinterNameWithContext printerNameWithContext, bool isDirectPrinters,
            out bool addThisPrinter)
        {
            var model = GetPrinterComboboxFromPrinterContext(printerNameWithContext, isDirectPrinters, out addThisPrinter);

            if(isDirectPrinters)
            {
                //First, add printer to the metadata cache if appropriate (only USB printers available as metadata printers):
                try
                {
                    // A null list from the watcher makes the whole check null, so registration is
                    // skipped rather than failing.
                    if (printerNameWithContext is PrintEngine.Common.Framework.DiscoveryAndCommunication.IUSBPrinterDiscoveryInfo && ManualDeviceWatcher.GetAvailableMetadataPrinters()?.FirstOrDefault(p => p.PrinterName == model.PrinterName) != null)
                    {
                        InstalledPrinters.AddMetadataPrinter(PrintersDiscovery.Constants.DIRECT_PRINT_PROVIDER_METADATA, printerNameWithContext);
                    }
                }
                catch (Exception e)
                {
                    this.GetLogger().Error($"Failed to add printer {model?.PrinterName} to metadata cache.", e);
                }
                
            }

            return model;
        }

        private void FreshenDiscoveredDevices(string discoverySystemName, string discoveryProviderName)
        {
            // The metadata provider is handled from the device watcher's own lists; any other
            // provider goes through the engine's added/existing/removed diff.
            if(discoveryProviderName == PrintersDiscovery.Constants.DIRECT_PRINT_PROVIDER_METADATA)
            {
                var availableMetadataPrinters = ManualDeviceWatcher.GetAvailableMetadataPrinters();
                if(availableMetadataPrinters != null)
                {
                    foreach (var printer in availableMetadataPrinters)
                    {
                        var model = PrinterList.FirstOrDefault(p => p.PrinterName == printer.PrinterName);
                        if (model != null)
                        {
                            //Update user defined printer name (ex: marker printer, etc):
                            model.UserDefinedPrinterName = printer.UserDefinedPrinterName;
                        }
                    }
                }


                var discoveredPrinterNames = ManualDeviceWatcher.EnumerateDiscoveredPrinters();
                if(discoveredPrinterNames != null)
                {
                    // GroupJoin by PrinterName keeps only discovered printers with no model of the
                    // same name. Example: discovered {P1, P2}, list holds P1, so only P2 is built
                    // and added.
                    var newPrinters = discoveredPrinterNames.GroupJoin(PrinterList, d => d.PrinterName, e => e.PrinterName, (discovered, existing) => (discovered, existing)).Where(groupJoin => !groupJoin.existing.Any()).Select(groupJoin => groupJoin.discovered);
                    foreach (var printer in newPrinters)
                    {
                        var model = GetPrinterComboBoxModel(printer, true, out var addThisPrinter);
                        if(model != null && addThisPrinter)
                        {
                            lock (_printerListLock) PrinterList.Add(model);
                        }
                    }

                    // Runs a Revisit refresh with default arguments, which also resets
                    // IncludeMetadataPrintersOffline to false and adds any further models through
                    // GeneratePrinterList.
                    RefreshPrinterServicesWrapper();
                }
            }
            else
            {
                // The engine splits the provider's printers into existing, added and removed
                // lists, which are applied to PrinterList below.
                InstalledPrinters.FreshenInstalledPrinters(discoverySystemName, discoveryProviderName, _discoveryOptions, out var existing, out var added, out var removed);

                // Runs before the diff is applied, so models GeneratePrinterList adds here may
                // then be replaced or removed by the diff.
                RefreshPrinterServicesWrapper();

                GeneratePrinterListFromAddedRemovedPrinters(added, existing, removed);
            }
        }

        /// <summary>
        /// Rebuilds models for existing printers, drops removed ones, then adds new ones. The three
        /// lists are read through Count, so none may be null.
        /// </summary>
        private void GeneratePrinterListFromAddedRemovedPrinters(
            List<PrintEngine.Common.Framework.DiscoveryAndCommunication.PrinterNameWithContext> addedPrinters, List<PrintEngine.Common.Framework.DiscoveryAndCommunication.PrinterNameWithContext> existingPrinters,
            List<PrintEngine.Common.Framework.DiscoveryAndCommunication.PrinterNameWithContext> removedPrinters)
        {
            // Nothing to apply when all three lists are empty.
            if (addedPrinters.Count < 1 && removedPrinters.Count < 1 && existingPrinters.Count < 1)
            {
                return;
            }

            if(existingPrinters.Count > 0)
            {
                foreach (var printer in existingPrinters)
                {
                    var model = PrinterList.FirstOrDefault(p => p.PrinterName == printer.PrinterName);
                    if (model != null)
                    {
                        // Rebuilt as a direct printer, so changed names or locations show up. The
                        // updated model can be null for a non-J7300 printer; it is then only
                        // removed from the list.
                        var updatedModel = GetPrinterComboboxFromPrinterContext(printer, true, out var addThisPrinter);
                        //Remove & update
                        lock (_printerListLock)
                        {
                            // Removal and re-add share one lock hold, so no other locked writer
                            // runs between them.
                            PrinterList.Remove(model);
                            if (updatedModel != null)
                            {
                                PrinterList.Add(updatedModel);
                            }
                        }
                    }
                }
            }

            if (removedPrinters.Count > 0)
            {
                foreach (var removedPrinter in removedPrinters)
                {
                    var model = PrinterList.FirstOrDefault(x => x.PrinterName == removedPrinter.PrinterName);
                    if (model != null)
                    {
                        lock (_printerListLock) PrinterList.Remove(model);
                        // Only removals with a USB context publish the unplug event, with the
                        // printer name as payload.
                        if(removedPrinter is PrinterNameWithUSBContext usbPrinter)
                        {
                            EventAggregator.GetEvent<UsbPrinterUnpluggedEvent>().Publish(removedPrinter.PrinterName);
                        }
                    }
                }
            }

            // Added printers go through GetPrinterComboBoxModel, so USB ones are also registered
            // as metadata printers.
            foreach (var addedPrinter in addedPrinters)
            {
                var model = GetPrinterComboBoxModel(addedPrinter, true, out var addThisPrinter);
                if (model != null && addThisPrinter)
                {
                    lock (_printerListLock) PrinterList.Add(model);
                }
            }
        }

        /// <summary>
        /// Refresh mode clears PrinterList first so it is rebuilt from scratch; the default Revisit
        /// mode keeps existing models and only adds.
        /// </summary>
        public void RefreshPrinterServicesWrapper(PrinterConnections printerConnections = PrinterConnections.Connected,
            RefreshInstalledPrintersMode refreshMode = RefreshInstalledPrintersMode.Revisit, bool showOfflineMetadataPrinters = false)
        {
            try
            {
                _discoveryOptions["IncludeMetadataPrintersOffline"] = showOfflineMetadataPrinters;
                if(refreshMode == RefreshInstalledPrintersMode.Refresh)
                {
                    lock (_printerListLock) PrinterList.Clear();
                }

                InstalledPrinters.AddPrintMethodDiscovery("WINDOWS_DRIVER");
                InstalledPrinters.AddPrintMethodDiscovery("DIRECT_PRINT");

                InstalledPrinters.RefreshInstalledPrinters(_discoveryOptions, printerConnections, refreshMode);
            }
            catch (Exception e)
            {
                this.GetLogger().Error($"Error refreshing the printer service wrapper containing connected printers.", e);
            }

            // Runs even when the refresh failed, on whatever InstalledPrinters still holds.
            GeneratePrinterList();
        }

        /// <summary>
        /// Gets PrinterComboBoxModel from PrinterNameWithContext
        /// </summary>
        /// <param name="printerNameWithContext">printerNameWithContext</param>
        /// <param name="isDirectPrinters">isDirectPrinters</param>
        /// <param name="addThisPrinter">true if printer is added, false otherwise</param>
        private PrinterComboBoxModel GetPrinterComboboxFromPrinterContext(
            PrintEngine.Common.Framework.DiscoveryAndCommunication.PrinterNameWithContext printerNameWithContext, bool isDirectPrinters, out bool addThisPrinter)
        {
            PrinterComboBoxModel model;
            addThisPrinter = true;

            // A null context and any driver other than "J7300" both return null with
            // addThisPrinter false.
            if(printerNameWithContext?.DriverName != "J7300")
            {
                addThisPrinter = false;
                return null;
            }

            if(isDirectPrinters)
            {
                model = new PrinterComboBoxModel()
                {
                    PrinterName = printerNameWithContext.PrinterName,
                    DriverName = printerNameWithContext.DriverName,
                    IsDirectPrinter = true,
                    IsSyranex = true,
                    Location = printerNameWithContext.PrinterLocation
                };

                // The user-given name is used unless the printer is a Bonjour network printer.
                if (!string.IsNullOrWhiteSpace(printerNameWithContext.UserGivenPrinterName) && !(printerNameWithContext is INetworkPrinterDiscoveryInfo networkPrinter && networkPrinter.IsBonjour))
                {
                    model.UserDefinedPrinterName = printerNameWithContext.UserGivenPrinterName;
                }

                if(printerNameWithContext is IUSBPrinterDiscoveryInfo)
                {
                    // For USB printers, a user-defined name from the device watcher wins; with no
                    // watcher entry the earlier value is kept.
                    model.UserDefinedPrinterName = ManualDeviceWatcher.GetAvailableMetadataPrinters()?.FirstOrDefault(p => p.PrinterName == model.PrinterName)?.UserDefinedPrinterName ?? model.UserDefinedPrinterName;
                }
            }
            else
            {
                //It's a Windows spooler printer (the only other choice)
                string driver = printerNameWithContext.DriverName;
                if (driver == null)
                {
                    addThisPrinter = false;
                    return null;
                }

                // Driver-context printers whose location begins with "USB" are left out of the
                // Windows-driver list.
                if (printerNameWithContext is PrinterNameWithDriverContext && (printerNameWithContext).PrinterLocation.StartsWith("USB"))
                {
                    addThisPrinter = false;
                    return null;
                }

                // Unlike the direct branch, the user-given name is copied as is, even when empty.
                model = new PrinterComboBoxModel()
                {
                    PrinterName = printerNameWithContext.PrinterName,
                    IsDirectPrinter = false,
                    DriverName = driver,
                    IsSyranex = true,
                    Location = printerNameWithContext.PrinterLocation,
                    UserDefinedPrinterName = printerNameWithContext.UserGivenPrinterName
                };
            }

            return model;
        }
    }
}
