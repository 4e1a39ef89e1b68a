/*
 * Builds the list of locally attached printers shown on a main screen and wires the commands that
 * rename, forget, refresh, status-check and firmware-update them. The base class hands discovered
 * printer contexts to UpdatePrinterList, which filters them, builds a PrinterInfoModel for each,
 * reads firmware info through UpdatePrinter, and replaces PrinterInfoCollection with direct
 * printers sorted first. On the first rebuild a background task runs PrinterFWUpdateUI. That task
 * polls _isPrinterInfoCollectionComplete under _lockObject and then sets each entry's update UI
 * state. UpdatePrinter, UserSettingsManager and the cached upgrade info list are created lazily by
 * InitializeUpdatePrinterAndUserSettings, which runs in the constructor and at the start of every
 * list rebuild.
 */
using TORVOVO.Common;
using TORVOVO.Common.Components;
using TORVOVO.Common.Components.Commands;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using PrintersDiscovery;
using PrintEngine.Common.Framework;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.PrinterServices;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Input;
using TORVOVO.NetworkPrinters.App.Properties;
using AppStoreServiceDtos;
using TORVOVO.Licensing.Presentation;
using Printing = PrintEngine.Printing.Common;
using TORVOVO.Presentation;
using System.Diagnostics;
using System.Threading.Tasks;
using PrinterStatus = PrintEngine.PrinterServices.PrinterStatus;

namespace TORVOVO.NetworkPrinters.App
{
    /// <summary>
    /// View model for the local printer list; the RelayCommands assigned in the constructor route
    /// UI actions to the private handlers below.
    /// </summary>
    public class UsbPrintersViewModel : PrinterBaseViewModel
    {
        #region fields and properties

        /// <summary>
        /// Set to true under _lockObject once UpdatePrinterList has assigned the new
        /// PrinterInfoCollection; PrinterFWUpdateUI polls it from another thread before reading the
        /// collection, and nothing in this class sets it back to false.
        /// </summary>
        private bool _isPrinterInfoCollectionComplete;

        private ICommand _openWindowsPrinterAndDevicesCommand;

        /// <summary>
        /// Created and loaded from storage on first use; UpdatePrinterList reads its
        /// ForceShowUpdateForBMP61 flag for every printer.
        /// </summary>
        private UserSettingsManager UserSettingsManager { get; set; }

        /// <summary>
        /// The selected printer; UpdatePrinterWithDownload sets it, and each list rebuild swaps it
        /// for the new instance with the same PrinterName.
        /// </summary>
        private PrinterInfoModel PrinterInfoModel { get; set; }

        /// <summary>
        /// Created once from PrinterServicesWrapper and used for every firmware query, version
        /// check and update run in this class.
        /// </summary>
        private UpdatePrinter UpdatePrinter { get; set; }

        /// <summary>
        /// The setter raises PropertyChanged only when a different command instance is assigned.
        /// </summary>
        public ICommand OpenWindowsPrinterAndDevicesCommand
        {
            get { return _openWindowsPrinterAndDevicesCommand; }
            set
            {
                if (value == _openWindowsPrinterAndDevicesCommand)
                    return;
                _openWindowsPrinterAndDevicesCommand = value;
                RaisePropertyChanged("OpenWindowsPrinterAndDevicesCommand");
            }
        }

        /// <summary>
        /// Stays true until the first UpdatePrinterList call ends; while it is true, per-printer
        /// update UI setup is left to the background PrinterFWUpdateUI task instead of being done
        /// inline.
        /// </summary>
        private bool _firstRefresh = true;
        /// <summary>
        /// Guards only _isPrinterInfoCollectionComplete, which is shared between the list rebuild
        /// and the background task.
        /// </summary>
        private object _lockObject = new object();
        private readonly AppStoreManager _appStoreManager = new AppStoreManager();
        /// <summary>
        /// Null means not fetched yet; after a WebException it becomes an empty list, so the fetch
        /// is not tried again.
        /// </summary>
        private IEnumerable<PrinterUpgradeInfoDto> _printerUpgradeInfoDtos = null;
        #endregion

        /// <summary>
        /// Initialization runs before the commands are created, so UpdatePrinter and the upgrade
        /// info already exist when any handler runs.
        /// </summary>
        public UsbPrintersViewModel(PrinterServicesWrapper printerServicesWrapper) : base(printerServicesWrapper, true)
        {
            InitializeUpdatePrinterAndUserSettings();

            OpenWindowsPrinterAndDevicesCommand = new RelayCommand(obj => OpenWindowsPrinterAndDevicesDialog(obj));
            DeleteCommand = new RelayCommand(obj => DeleteUsbPrinter(obj));
            UpdatePrinterCommand = new RelayCommand(obj => UpdatePrinterWithDownload(obj));
            StatusCheckCommand = new RelayCommand(obj => StatusCheck(obj));
        }


        #region Printer Rename, Refresh, List, and Delete region

        /// <summary>
        /// The model arrives with PrinterDisplayName already edited by the user, and this method
        /// accepts or rolls back that edit. It returns silently, with no analytics, when the
        /// printer is not among the discovered names, when its context is not DirectPrinterData, or
        /// when the name is unchanged and no user-defined name is stored.
        /// </summary>
        protected override void RenamePrinter(object obj)
        {
            var printerInfoModel = obj as PrinterInfoModel;
            if (printerInfoModel == null)
            {
                const string text = "In UsbPrintersViewModel.cs, RenamePrinter(), cannot cast object (null) as PrinterInfoModel";
                BWServiceLocator.Current.GetLogger<MWNetworkPrintersApp>().Error(text);
                throw new NullReferenceException(text);
            }

            var printerNameWithContext = PrinterServicesWrapper.InstalledPrinters.GetDiscoveredPrinterNamesWithContext()?.FirstOrDefault(p => p.PrinterName == printerInfoModel.PrinterName);
            if (printerNameWithContext == null) return;
            var directPrinterData = printerNameWithContext.Context as DirectPrinterData;
            if (directPrinterData == null) return;
            // Example: the device name is "P1", the display name is still "P1" and
            // UserDefinedPrinterName is blank, so there is nothing to persist.
            if (printerInfoModel.PrinterDisplayName == printerNameWithContext.PrinterName
                && string.IsNullOrWhiteSpace(directPrinterData.UserDefinedPrinterName)) return;


            // Both checks run, so one edit can show two error dialogs before the rollback below.
            var didSpecifiedBadPrinterName = false;
            if (string.IsNullOrWhiteSpace(printerInfoModel.PrinterDisplayName))
            {
                UserInteraction.ShowError(Resources.AddPrinter_Form_Bad_Printer_Name_Blank, null);
                didSpecifiedBadPrinterName = true;
            }

            // The duplicate test ignores case and skips the printer being renamed, matched by
            // PrinterName; renaming to "office" while another entry shows "Office" is rejected.
            if (PrinterInfoCollection.Any(p => p.PrinterDisplayName.Equals(printerInfoModel.PrinterDisplayName,
                StringComparison.OrdinalIgnoreCase) && printerInfoModel.PrinterName != p.PrinterName))
            {
                UserInteraction.ShowError(Resources.AddPrinter_Form_Bad_Printer_Name_Already_Exists, null);
                didSpecifiedBadPrinterName = true;
            }

            if (didSpecifiedBadPrinterName)
            {
                // A rejected name is rolled back from the PrinterBeingRenamed snapshot; if that
                // snapshot is null the edited text stays in the list.
                var tempModel = PrinterInfoCollection.FirstOrDefault(p => printerInfoModel.PrinterName == p.PrinterName);
                if (tempModel != null && PrinterBeingRenamed != null) tempModel.PrinterDisplayName = PrinterBeingRenamed.PrinterDisplayName;
            }
            else if (printerInfoModel.PrinterDisplayName != directPrinterData.UserDefinedPrinterName)
            {
                // An accepted name drops the cached version settings entry for this printer,
                // stores the name in the context, writes the metadata entry, and then re-reads
                // firmware info under the new data.
                var printerVersionSettings = BWServiceLocator.Current.GetInstance<PrinterVersionSettings>();
                printerVersionSettings.RemoveValue(printerInfoModel.PrinterName);
                directPrinterData.UserDefinedPrinterName = printerInfoModel.PrinterDisplayName;
                ManualDeviceWatcher.AddOrUpdateMetadataPrinterEntry(directPrinterData);
                UpdatePrinter.RefreshPrinterFirmwareInfoFromPrinterName(printerInfoModel);
            }
            // Analytics and clearing PrinterBeingRenamed run for accepted and rejected names
            // alike, once the early returns are passed.
            AnalyticsService.TrackEvent("Main screen. User renames printer", "Usb printer");
            PrinterBeingRenamed = null;
        }

        protected override void RefreshPrinters(object obj)
        {
            RefreshPrinters();
        }

        public void OnRefreshPrinters()
        {
            RefreshPrinters();
        }

        private void RefreshPrinters()
        {
            // The using block ends the wait state even if the refresh throws.
            using (WaitStateManager.StartWaitState())
            {
                BWServiceLocator.Current.GetLogger<MWNetworkPrintersApp>().Info("REFRESHING USB PRINTERS");
                // IncludeOnlyLocalName is the same refresh mode that StatusCheck uses.
                PrinterServicesWrapper.RefreshPrinterServicesWrapper(refreshMode: RefreshInstalledPrintersMode.IncludeOnlyLocalName);
                AnalyticsService.TrackEvent("Main screen. Refresh button clicked");
            }
        }

        /// <summary>
        /// Rebuilds the whole list from scratch on every call; there is no await, so the body runs
        /// to the end on the calling thread. The counters feed one analytics event, which is sent
        /// on the first call only.
        /// </summary>
        protected override async void UpdatePrinterList(List<PrinterNameWithContext> printerNamesWithContexts)
        {
            var localPrinterInfoCollection = new List<PrinterInfoModel>();
            int onlinePrinters = 0;
            int managedPrinters = 0; // Network printers cached in ManualDeviceWatcher.MetadataFilePath
            int driverPrinters = 0; // Network + USB printers detected through Syranex Printer SW SDK

            // On the first call this can fetch the upgrade info list over the network before any
            // printer is processed.
            InitializeUpdatePrinterAndUserSettings();

            if (_firstRefresh)
            {
                // The task is not awaited; it waits on _isPrinterInfoCollectionComplete, so it
                // reads PrinterInfoCollection only after it is replaced below.
                Task.Factory.StartNew(() => PrinterFWUpdateUI());
            }

            foreach (var printerNameWithContext in printerNamesWithContexts)
            {
                var usbDiscoveryInfo = printerNameWithContext as IUSBPrinterDiscoveryInfo;
                var driverDiscoveryInfo = printerNameWithContext as IDriverPrinterDiscoveryInfo;

                // Printers without USB or driver context are listed as plain entries unless they are network printers
                if ((usbDiscoveryInfo == null) && (driverDiscoveryInfo == null))
                {
                    // Contexts that are neither USB, driver nor network are listed as plain
                    // entries with the driver image, always marked online and not upgradable;
                    // network-only contexts are skipped.
                    if (!(printerNameWithContext is INetworkPrinterDiscoveryInfo))
                    {
                        var printerImage = PrinterServicesWrapper.GetPrinterImage(printerNameWithContext.DriverName, null);
                        localPrinterInfoCollection.Add(new PrinterInfoModel(printerNameWithContext.PrinterName, printerNameWithContext.DriverName,
                            printerNameWithContext.PrinterName, printerNameWithContext.PrinterLocation,
                            printerImage, false, String.Empty,
                            isDirectPrinter: false, isFirmwareUpgradable: false, printerFirmwareInfo: null, isOnline: true, forceShowUpdateArrow: false));

                        if (printerNameWithContext.IsIDriverPrinterDiscoveryInfo())
                        {
                            driverPrinters++;
                        }

                        if (printerNameWithContext.IsOnline)
                        {
                            onlinePrinters++;
                        }
                    }
                    continue;
                }

                // Driver-only contexts carry no DirectPrinterData; they are kept and later marked
                // as non-direct with an empty serial number.
                var directPrinterData = printerNameWithContext.Context as DirectPrinterData;
                
                if (directPrinterData != null)
                {
                    // These don't belong in the list to avoid possible duplication.  Will be picked up in driver list if they are Syranex printers
                    if (directPrinterData.IsManual || directPrinterData.IsNetworkPrinter) continue;
                }
                
                var driverName = printerNameWithContext.DriverName;

                // Only display Syranex printers
                var isSyranexPrinter = PrinterServicesWrapper.IsSyranexPrinter(driverName);
                // Printers whose driver fails IsSyranexPrinter are dropped before any firmware
                // query is made.
                if (!isSyranexPrinter) continue;

                // Null when the printer interface is not IUpgradablePrinter; the entry is then not
                // firmware upgradable and counts as online through GetPrinterOnlineStatus.
                var upgradablePrinter = PrinterServicesWrapper.InstalledPrinters.GetPrinterInterface(printerNameWithContext.PrinterName) as IUpgradablePrinter;
                var isPrinterOnline = GetPrinterOnlineStatus(upgradablePrinter);

                // The out value is discarded; a null combobox drops the printer from the list.
                var combobox = PrinterServicesWrapper.GetPrinterComboboxFromPrinterContext(printerNameWithContext,
                    directPrinterData != null, out _);

                if (combobox == null) continue;
                
                var printerName = combobox.PrinterName;
                // The update arrow is forced only when the driver name matches that model check
                // and the user setting is on.
                var forceShowUpgradeForBMP61 = Printing.IsSyranexBMP61Printer(printerNameWithContext.DriverName) && this.UserSettingsManager.ForceShowUpdateForBMP61;

                // The display name prefers the user-defined name (see GetPrinterNameFromCombobox).
                var printerInfoModel = new PrinterInfoModel(printerName, combobox.DriverName,
                    GetPrinterNameFromCombobox(combobox), printerNameWithContext.PrinterLocation,
                    combobox.ImageData, false,
                    directPrinterData != null ? directPrinterData.SerialNumber : String.Empty, 
                    isDirectPrinter: directPrinterData != null, isFirmwareUpgradable: upgradablePrinter != null, printerFirmwareInfo: null, isOnline: isPrinterOnline, forceShowUpdateArrow: forceShowUpgradeForBMP61);

                // When this returns null, the version texts stay unset and IsFirmwareUpgradable
                // keeps the value derived from upgradablePrinter.
                var printerFirmwareInfo = UpdatePrinter.GetUpgradeInfoFromPrinterName(printerInfoModel);

                if (printerFirmwareInfo != null)
                {
                    // The serial number is written back and persisted only when the reported one
                    // is non-blank and differs, so a blank reading never erases a stored serial.
                    if (directPrinterData != null && directPrinterData.SerialNumber != printerFirmwareInfo.SerialNumber &&
                        !string.IsNullOrWhiteSpace(printerFirmwareInfo.SerialNumber))
                    {
                        directPrinterData.SerialNumber = printerFirmwareInfo.SerialNumber;
                        ManualDeviceWatcher.AddOrUpdateMetadataPrinterEntry(directPrinterData);
                    }

                    printerInfoModel.FwInfoText = printerFirmwareInfo.FirmwareVersionNumber;
                    printerInfoModel.YbInfoText = printerFirmwareInfo.LabelLibraryVersionNumber;

                    printerInfoModel.SetPrinterUpgradeInfo(printerFirmwareInfo);

                    // Check what is current printer firmware version
                    var isFWUpdatable = UpdatePrinter.IsFirmwareAtMinimumVersionToUpdate(driverName, printerFirmwareInfo.FirmwareVersionNumber);

                    // Only logged here; the flag itself is cleared in the else branch below.
                    if (!isFWUpdatable)
                    {
                        var msg = "Printer firmware version does not allow for updates, printer: " + printerInfoModel.PrinterName + ", version: " + printerInfoModel.FwInfoText;
                        BWServiceLocator.Current.GetLogger<MWNetworkPrintersApp>().Info(msg);
                        msg = null;
                    }

                    if (isFWUpdatable)
                    {
                        // Later rebuilds set the update UI state inline, because the background
                        // task runs only after the first rebuild.
                        if (!_firstRefresh)
                        {
                            ConfigureUiForPrinterUpdateProcess(printerInfoModel);
                        }
                    }
                    else
                    {
                        printerInfoModel.IsFirmwareUpgradable = false;
                    }
                }

                localPrinterInfoCollection.Add(printerInfoModel);

                // Driver Printers
                if (printerNameWithContext.IsIDriverPrinterDiscoveryInfo())
                {
                    driverPrinters++;
                }

                // Online Printers
                if (printerNameWithContext.IsOnline)
                {
                    onlinePrinters++;
                }
            }

            // Sorting by IsDirectPrinter descending puts true first: a direct "Zeta" comes before
            // a non-direct "Alpha", then names sort within each group.
            PrinterInfoCollection = new ObservableCollection<PrinterInfoModel>(localPrinterInfoCollection.OrderByDescending(p => p.IsDirectPrinter).ThenBy(p => p.PrinterDisplayName));

            // The selection is kept by PrinterName; if that printer is gone it becomes null, and
            // the next rebuild then picks the first entry.
            if (PrinterInfoModel != null)
            {
                PrinterInfoModel = PrinterInfoCollection.FirstOrDefault(x => string.Equals(x.PrinterName, PrinterInfoModel.PrinterName));
            }
            else
            {
                PrinterInfoModel = PrinterInfoCollection.FirstOrDefault();
            }

            // The flag is published only after PrinterInfoCollection and the selection are
            // assigned, so the background task never reads a half-built list.
            lock (_lockObject)
            {
                _isPrinterInfoCollectionComplete = true;
            }

            // managedPrinters counts listed entries whose names appear in the metadata file; the
            // other counters are computed on every call but only reported here.
            if (_firstRefresh)
            {
                _firstRefresh = false;
                var metadataList = ManualDeviceWatcher.GetAvailableMetadataPrinters();
                foreach (var printerInfo in this.PrinterInfoCollection)
                {
                    if (metadataList.Any(x => x.PrinterName == printerInfo.PrinterName))
                    {
                        managedPrinters++;
                    }
                }

                AnalyticsService.TrackEvent("Main screen. Managed network printers", string.Format("Online: {0}, Cached {1}, Driver: {2}",
                    onlinePrinters,
                    managedPrinters,
                    driverPrinters));

                metadataList = null;
            }
        }

        /// <summary>
        /// Sets the label-library-only and firmware-only flags, then the update UI state. An
        /// offline printer gets UpdateNotAvailable. When online, the out flag from
        /// AreUpgradesUpToDate, if set, overrides either result with UpdateNotAvailable. Any
        /// exception also gives UpdateNotAvailable.
        /// </summary>
        private void ConfigureUiForPrinterUpdateProcess(PrinterInfoModel printerInfoModel)
        {
            try
            {
                var doShowNotAvailableUI = false;
                bool isYbOnly;

                bool isPrinterOnline = printerInfoModel.IsOnline;
                
                printerInfoModel.OnlySupportsLabelLibraryUpgrades = UpdatePrinter.DoesPrinterSupportOnlyYBUpgrade(printerInfoModel, out isYbOnly);
                var isFwOnly = false;
                printerInfoModel.OnlySupportsFirmwareUpgrades = UpdatePrinter.DoesPrinterSupportOnlyFirmwareUpgrade(printerInfoModel, out isFwOnly);

                if (isPrinterOnline)
                {
                    // Get latest available information from App Store
                    if (UpdatePrinter.AreUpgradesUpToDate(printerInfoModel, AppStoreServiceDtos.UpdateType.Manual, _printerUpgradeInfoDtos, out doShowNotAvailableUI))
                    {
                        printerInfoModel.SetUpdateFwUiToolState(UiToolState.FirmwareUpToDate);
                    }
                    else
                    {
                        printerInfoModel.SetUpdateFwUiToolState(UiToolState.Initial_UpdateAvailable);
                    }
                }
                else
                {
                    doShowNotAvailableUI = true;
                }
                
                if (doShowNotAvailableUI)
                {
                    printerInfoModel.SetUpdateFwUiToolState(UiToolState.Initial_UpdateNotAvailable);
                }
            }
            catch (Exception)
            {
                printerInfoModel.SetUpdateFwUiToolState(UiToolState.Initial_UpdateNotAvailable);
            }
        }

        /// <summary>
        /// A null argument or a non-PrinterInfoModel throws without logging, unlike RenamePrinter
        /// and StatusCheck.
        /// </summary>
        private void DeleteUsbPrinter(object obj)
        {            
            var printerInfoModel = obj as PrinterInfoModel;
            if (printerInfoModel == null)
            {
                const string text =
                    "In UsbPrintersViewModel.cs, DeleteUsbPrinter(), cannot cast object (null) as PrinterInfoModel";
                throw new NullReferenceException(text);
            }

            DeleteUsbPrinter(printerInfoModel);
        }

        /// <summary>
        /// Asks for confirmation by default. On yes it removes and saves the version settings
        /// entry, removes the metadata entry, and removes this instance from the displayed
        /// collection; a "no" changes nothing.
        /// </summary>
        private void DeleteUsbPrinter(PrinterInfoModel printerInfoModel, bool showConfirmDlg = true)
        {
            if (printerInfoModel == null)
                return;

            if (showConfirmDlg)
            {
                var doRemovePrinter = UserInteraction.ShowYesNoQuestion(Resources.Prompt_ForgetPrinter);
                if (!doRemovePrinter)
                    return;
            }

            var printerData = BWServiceLocator.Current.GetInstance<PrinterVersionSettings>();
            printerData.RemoveValue(printerInfoModel.PrinterName);
            printerData.SaveToStorage();
            ManualDeviceWatcher.RemoveMetadataPrinter(printerInfoModel.PrinterName);
            PrinterInfoCollection.Remove(printerInfoModel);
            AnalyticsService.TrackEvent("Main screen. Printer deleted", "Usb printer");
        }
        #endregion


        #region Misc. Helper functions region

        /// <summary>
        /// Example: UserDefinedPrinterName "Front desk" gives "Front desk"; a blank or whitespace
        /// value falls back to PrinterName.
        /// </summary>
        private string GetPrinterNameFromCombobox(PrinterComboBoxModel printerComboBoxModel)
        {
            string calculatedPrinterName;
            if (!string.IsNullOrWhiteSpace(printerComboBoxModel.UserDefinedPrinterName))
            {
                calculatedPrinterName = printerComboBoxModel.UserDefinedPrinterName;
            }
            else
            {
                calculatedPrinterName = printerComboBoxModel.PrinterName;
            }

            return calculatedPrinterName;
        }

        public bool GetPrinterOnlineStatus(IUpgradablePrinter upgradablePrinter)
        {
            bool isPrinterOnline;

            // Only an explicit Offline status gives false; a null printer or null PrinterInfo
            // makes the comparison null != Offline, which reports online.
            if (upgradablePrinter?.PrinterInfo?.Status != PrinterStatus.Offline)
            {
                isPrinterOnline = true;
            }
            else
            {
                isPrinterOnline = false;
            }

            
            return isPrinterOnline;
        }
        #endregion

        #region "UI Commands"
        #region "DP-839 : Printer profiles : Initializing User settings manager"
        /// <summary>
        /// Initialize user setting object
        /// </summary>
        private void InitializeUpdatePrinterAndUserSettings()
        {
            // Each member is created only once, so repeated calls from UpdatePrinterList cost
            // nothing after the first.
            if (UpdatePrinter is null)
            {
                UpdatePrinter = new UpdatePrinter(PrinterServicesWrapper);
            }

            if (UserSettingsManager == null)
            {
                UserSettingsManager = new UserSettingsManager(NetworkPrintersApp.Current);
                UserSettingsManager.LoadFromStorage();
            }

            // _appStoreManager is readonly and assigned at declaration, so in practice the fetch
            // depends only on _printerUpgradeInfoDtos being null; exceptions other than
            // WebException are not caught here.
            if (_appStoreManager != null && _printerUpgradeInfoDtos == null)
            {
                try
                {
                    _printerUpgradeInfoDtos = _appStoreManager.GetPrinterUpgradeInfosFromAppStore();
                }
                catch (WebException e)
                {
                    const string text = "cannot get printer information from App Store API, exception: ";
                    var exceptionMsg = text + e.Message;
                    BWServiceLocator.Current.GetLogger<MWNetworkPrintersApp>().Error(exceptionMsg);
                    _printerUpgradeInfoDtos = new List<PrinterUpgradeInfoDto>();
                }
            }
        }
        #endregion
        #region "DP-843 : Printer profiles : Devices and Printers command"
        private void OpenWindowsPrinterAndDevicesDialog(object obj)
        {
            try
            {
                // control.exe is taken from the system folder; any failure to start it is
                // swallowed, with no message shown.
                var controlExe = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "control.exe");
                // "Microsoft.DevicesAndPrinters" is the control panel page to open
                System.Diagnostics.Process.Start(controlExe, "/name Microsoft.DevicesAndPrinters");
            }
            catch
            {
            }
        }
        #endregion
        #region "DP-843 : Printer profiles : FW update command region"
        /// <summary>
        /// Each user control has image, display name
        /// Change value to FW Info to current version
        /// Based on version, display different UI
        /// </summary>
        private void PrinterFWUpdateUI()
        {
            // Runs on a background task and loops with 250 ms sleeps until the first list rebuild
            // publishes its completion flag.
            bool isPrinterInfoCollectionComplete = false;

            while (!isPrinterInfoCollectionComplete)
            {
                lock (_lockObject)
                {
                    if (_isPrinterInfoCollectionComplete)
                    {
                        isPrinterInfoCollectionComplete = true;
                    }
                }

                if (!isPrinterInfoCollectionComplete)
                {
                    Thread.Sleep(250);
                }
            }

            // Uses GetPrinterByName rather than the InstalledPrinters interface; printers that are
            // not IUpgradablePrinter are skipped and keep their current UI state.
            foreach (var printerInfoModel in PrinterInfoCollection)
            {
                // Get printer context information from printer name
                var upgradablePrinter = PrinterServicesWrapper.GetPrinterByName(printerInfoModel.PrinterName) as IUpgradablePrinter;

                if (upgradablePrinter == null)
                {
                    continue;
                }

                try
                {
                    // Check for upgrade in background
                    var doShowNotAvailableUI = false;

                    if (printerInfoModel.IsOnline)
                    {
                        bool isYbOnly;
                        printerInfoModel.OnlySupportsLabelLibraryUpgrades = UpdatePrinter.DoesPrinterSupportOnlyYBUpgrade(printerInfoModel, out isYbOnly);
                        var isFwOnly = false;
                        printerInfoModel.OnlySupportsFirmwareUpgrades = UpdatePrinter.DoesPrinterSupportOnlyFirmwareUpgrade(printerInfoModel, out isFwOnly);
                
                        // The minimum version check here reads the live FirmwareVersion from the
                        // printer. Below that minimum an online printer gets no state change,
                        // because doShowNotAvailableUI stays false.
                        if (upgradablePrinter !=null && UpdatePrinter.IsFirmwareAtMinimumVersionToUpdate(upgradablePrinter.PrinterInfo.DriverName, upgradablePrinter.FirmwareVersion))
                        {
                            if (UpdatePrinter.AreUpgradesUpToDate(printerInfoModel, AppStoreServiceDtos.UpdateType.Manual, _printerUpgradeInfoDtos, out doShowNotAvailableUI))
                            {
                                printerInfoModel.SetUpdateFwUiToolState(UiToolState.FirmwareUpToDate);
                            }
                            else
                            {
                                printerInfoModel.SetUpdateFwUiToolState(UiToolState.Initial_UpdateAvailable);
                            }    
                        }
                    }
                    else
                    {
                        doShowNotAvailableUI = true;
                    }

                    if (doShowNotAvailableUI)
                    {
                        printerInfoModel.SetUpdateFwUiToolState(UiToolState.Initial_UpdateNotAvailable);
                    }
                }
                catch (Exception)
                {
                    // A failure for one printer marks only that printer as not available, and the
                    // loop goes on to the next.
                    printerInfoModel.SetUpdateFwUiToolState(UiToolState.Initial_UpdateNotAvailable);
                }
            }
        }

        /// <summary>
        /// Refreshes the wrapper, re-reads firmware info for one printer, copies it into the model,
        /// and recomputes the update state only when the model is online. Any exception, including
        /// the bad-argument one, ends up in the error dialog below.
        /// </summary>
        private void StatusCheck(object obj)
        {
            try
            {
                using (WaitStateManager.StartWaitState())
                {
                    BWServiceLocator.Current.GetLogger<MWNetworkPrintersApp>().Info("STATUS CHECKING USB PRINTERS");
                    var printerInfoModel = obj as PrinterInfoModel;
                    if (printerInfoModel == null)
                    {
                        const string text = "In UsbPrintersViewModel.cs, StatusCheck(), cannot cast object (null) as PrinterInfoModel";
                        BWServiceLocator.Current.GetLogger<MWNetworkPrintersApp>().Error(text);
                        throw new NullReferenceException(text);
                    }

                    var upgradablePrinter = PrinterServicesWrapper.InstalledPrinters.GetPrinterInterface(printerInfoModel.PrinterName) as IUpgradablePrinter;

                    PrinterServicesWrapper.RefreshPrinterServicesWrapper(refreshMode: RefreshInstalledPrintersMode.IncludeOnlyLocalName);

                    // Get discovered printer information
                    var printerNameWithContext = PrinterServicesWrapper.InstalledPrinters.GetDiscoveredPrinterNamesWithContext()?.FirstOrDefault(p => p.PrinterName == printerInfoModel.PrinterName);
                    // A printer no longer among the discovered names leaves the model untouched,
                    // and the wait state still ends.
                    if (printerNameWithContext == null) return;

                    var directPrinterData = printerNameWithContext.Context as DirectPrinterData;

                    // Update printer firmware info
                    var printerFirmwareInfo = UpdatePrinter.RefreshPrinterFirmwareInfoFromPrinterName(printerInfoModel);

                    // Copies version, date, DPI and the only-library or only-firmware capabilities
                    // from the refreshed info, replacing values set during the list rebuild.
                    printerInfoModel.FwInfoText = printerFirmwareInfo.FirmwareVersionNumber;
                    printerInfoModel.FwInfoDate = printerFirmwareInfo.FirmwareUpgradeDate;
                    printerInfoModel.YbInfoText = printerFirmwareInfo.LabelLibraryVersionNumber;
                    printerInfoModel.YbInfoDate = printerFirmwareInfo.LabelLibraryUpgradeDate;
                    printerInfoModel.PrinterDpi = printerFirmwareInfo.PrinterDpi;
                    printerInfoModel.OnlySupportsLabelLibraryUpgrades = printerFirmwareInfo.CanUpdateOnlyLabelLibrary;
                    printerInfoModel.OnlySupportsFirmwareUpgrades = printerFirmwareInfo.CanUpdateOnlyFirmware;

                    // Update Ui state
                    var DoShowUpdateCorrect = false;

                    if (printerInfoModel.IsOnline)
                    {
                        if (UpdatePrinter.AreUpgradesUpToDate(printerInfoModel, AppStoreServiceDtos.UpdateType.Manual, _printerUpgradeInfoDtos, out DoShowUpdateCorrect))
                        { 
                            printerInfoModel.SetUpdateFwUiToolState(UiToolState.FirmwareUpToDate);
                        }
                        else
                        {
                            printerInfoModel.SetUpdateFwUiToolState(UiToolState.Initial_UpdateAvailable);
                        }
                        // Applied after the up-to-date check, so a set out flag overrides either
                        // state with UpdateNotAvailable.
                        if (DoShowUpdateCorrect)
                        {
                            printerInfoModel.SetUpdateFwUiToolState(UiToolState.Initial_UpdateNotAvailable);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                BWServiceLocator.Current.GetUserInteractionService().ShowError($"Error while checking status of printer: {e.Message}", "Status Check");
            }
        }

        /// <summary>
        /// Stores the argument as the selected PrinterInfoModel, so the list rebuild keeps it
        /// selected afterward; a wrong or null argument leaves the property null and throws.
        /// </summary>
        private void UpdatePrinterWithDownload(object obj)
        {
            // Update printer with new forms
            PrinterInfoModel = obj as PrinterInfoModel;
            if (PrinterInfoModel == null)
            {
                const string text = "In UsbPrintersViewModel.cs, UpdatePrinterWithDownload(), cannot cast object (null) as PrinterInfoModel";
                throw new NullReferenceException(text);
            }

            // OnRefreshPrinters is passed in as the callback for the update process, and it
            // rebuilds the printer list.
            UpdatePrinter.UpdatePrinterProcess(PrinterInfoModel, OnRefreshPrinters);
        }
        #endregion
        #endregion
    }
}
