/*
 * A WPF view model that lists the network printers found by discovery, lets the user add, rename,
 * delete and test manual entries, and shows a firmware upgrade state for upgradable models. A
 * refresh sets two flags and asks the services wrapper to rediscover printers. UpdatePrinterList
 * then rebuilds PrinterInfoCollection from the discovery contexts it is given. Along the way it
 * keeps a cache of online status, fetches app store upgrade data once, and reuses lazily created
 * helpers. IsNetworkPrinterConnected is the single connectivity probe: it pings, optionally
 * queries the printer for supply info, and records an analytics event. Background refreshes and
 * status checks call it, as well as the test button.
 */
namespace TORVOVO.NetworkPrinters.App
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Text;
    using System.Windows;
    using System.Windows.Input;
    using AppStoreServiceDtos;
    using log4net;
    using TORVOVO.Common;
    using TORVOVO.Common.Components;
    using TORVOVO.Common.Components.Commands;
    using TORVOVO.Core;
    using TORVOVO.Licensing.Presentation;
    using TORVOVO.NetworkPrinters.App.Properties;
    using TORVOVO.Presentation;
    using PrintEngine.PrinterServices;
    using PrintEngine.Common.Framework.DiscoveryAndCommunication;
    using PrintersDiscovery;
    using PrintEngine.Printing;

    /// <summary>
    /// View model for the network printer list. Only entries whose context is
    /// INetworkPrinterDiscoveryInfo, that are not temporary manual printers, and whose combobox
    /// info reports IsSyranex are shown; manual and Bonjour entries are merged into one
    /// collection.
    /// </summary>
    public class NetworkPrintersViewModel : PrinterBaseViewModel
    {
        // This variable is used when expanding a section of the DataGrid is used to view more information about a printer.
        // When the section is expanded, a WPF element references this property in the DataGrid.
        // When PrinterInfoModel is null, the WPF element will collapse this section when this variable is null or not set,
        // regardless of whether the user has previously expanded a section. This is definitely not what we want to do when
        // we are refreshing the printer list. PrinterInfoModel is never null when the user wants to update a printer, but this
        // variable is not set when we are refreshing the printer list. To prevent this section of the DataGrid from collapsing,
        // PrinterInfoModel is to NOT be set to null.
        private bool _firstRefresh = true;
        /// <summary>
        /// Set to true only by RefreshPrinters and never cleared in this class. During the first
        /// list rebuild, upgrade UI is configured per printer only when this is true, so once the
        /// refresh command has run, first-pass rebuilds also configure it.
        /// </summary>
        private bool _uiRefresh = false;

        /// <summary>
        /// Created once and loaded from storage by InitializeUpdatePrinterAndUserSettings; later
        /// calls keep the same instance.
        /// </summary>
        private UserSettingsManager UserSettingsManager { get; set; }
        /// <summary>
        /// The selected row. After each rebuild it is re-pointed to the new entry with the same
        /// PrinterName, which becomes null if that printer is gone. When it starts out null, the
        /// first entry is taken. AddSingleManualPrinter sets it to the printer just added.
        /// </summary>
        private PrinterInfoModel PrinterInfoModel { get; set; }
        /// <summary>
        /// Created lazily and used for firmware queries and the update process. UpdatePrinterList
        /// and the constructor both initialise it first, because the rebuild loop dereferences it
        /// for online upgradable printers.
        /// </summary>
        private UpdatePrinter UpdatePrinter { get; set; }
        private object _lockObject = new object();

        #region Printer Upgrade Process...

        /// <summary>
        /// The source of the upgrade data passed to every up-to-date check in this class.
        /// </summary>
        private AppStoreManager _appStoreManager = new AppStoreManager();
        /// <summary>
        /// Null means the data has not been fetched yet. A WebException during the fetch stores an
        /// empty list instead, so later initialisation calls do not try again.
        /// </summary>
        private IEnumerable<PrinterUpgradeInfoDto> _printerUpgradeInfoDtos = null;

        #endregion

        /// <summary>
        /// Passed as the application name when supply info is requested from a printer during a
        /// connection test.
        /// </summary>
        private const string NetworkPrintersAppName = "NetworkPrinters";

        private bool _isPrinterInfoCollectionComplete;
        /// <summary>
        /// Maps discovery contexts of upgradable printers to online status. It is rebuilt only on
        /// first-refresh passes and reused by later rebuilds. A context missing from the map is
        /// treated as offline.
        /// </summary>
        private Dictionary<PrinterNameWithContext, bool> _onlineStatusPrinters;

        /// <summary>
        /// Starts collapsed; this class only exposes it and never changes it.
        /// </summary>
        private Visibility _scrimLayerVisibility = Visibility.Collapsed;
        /// <summary>
        /// Set after each rebuild: visible only when at least one manual printer remains after
        /// Bonjour duplicates are removed.
        /// </summary>
        private Visibility _testConnectionColumnVisibility;
        /// <summary>
        /// Set after each rebuild: 140 when any Bonjour printer is listed, otherwise 85.
        /// </summary>
        private int _deleteButtonColumnWidth;

        private ICommand _addPrinterCommand;
        private ICommand _testCommand;

        /// <summary>
        /// Passes false to the base constructor and wires each command to a private handler.
        /// Because initialisation runs here, the app store lookup happens synchronously during
        /// construction.
        /// </summary>
        public NetworkPrintersViewModel(PrinterServicesWrapper printerServicesWrapper)
            : base(printerServicesWrapper, false)
        {
            // Any exception from the app store other than WebException propagates out of the
            // constructor.
            InitializeUpdatePrinterAndUserSettings();

            AddPrinterCommand = new RelayCommand((obj) => AddNetworkPrinter(obj));
            TestCommand = new RelayCommand((obj) => TestNetworkPrinterConnection(obj));
            // DeleteCommand, UpdatePrinterCommand and StatusCheckCommand are inherited properties;
            // this constructor only assigns their handlers.
            DeleteCommand = new RelayCommand((obj) => DeleteNetworkPrinter(obj));
            UpdatePrinterCommand = new RelayCommand((obj) => UpdatePrinterWithDownload(obj));
            StatusCheckCommand = new RelayCommand((obj) => StatusCheck(obj));
        }

        public Visibility ScrimLayerVisibility
        {
            get { return _scrimLayerVisibility; }
            set
            {
                // Returning on an equal value avoids raising PropertyChanged when nothing changed.
                if (_scrimLayerVisibility == value)
                    return;
                _scrimLayerVisibility = value;
                RaisePropertyChanged("ScrimLayerVisibility");
            }
        }

        public Visibility TestConnectionColumnVisibility
        {
            get { return _testConnectionColumnVisibility; }
            set
            {
                if (_testConnectionColumnVisibility == value)
                    return;
                _testConnectionColumnVisibility = value;
                RaisePropertyChanged("TestConnectionColumnVisibility");
            }
        }

        public int DeleteButtonColumnWidth
        {
            get { return _deleteButtonColumnWidth; }
            set
            {
                if (_deleteButtonColumnWidth == value)
                    return;
                _deleteButtonColumnWidth = value;
                RaisePropertyChanged("DeleteButtonColumnWidth");
            }
        }

        public ICommand AddPrinterCommand
        {
            get { return _addPrinterCommand; }
            set
            {
                // ICommand has no value equality, so identity decides whether a change is raised.
                if (ReferenceEquals(value, _addPrinterCommand))
                    return;
                _addPrinterCommand = value;
                RaisePropertyChanged("AddPrinterCommand");
            }
        }

        #region Commands...

        public ICommand TestCommand
        {
            get { return _testCommand; }
            set
            {
                if (ReferenceEquals(value, _testCommand))
                    return;
                _testCommand = value;
                RaisePropertyChanged("TestCommand");
            }
        }

        #endregion

        /// <summary>
        /// Runs inside a wait state. It resets the flags so that the next list rebuild is treated
        /// as a first pass started from the UI: online status is re-probed and the upgrade UI is
        /// configured for each printer.
        /// </summary>
        protected override void RefreshPrinters(object obj)
        {
            using (WaitStateManager.StartWaitState())
            {
                var logger = BWServiceLocator.Current.GetLogger<MWNetworkPrintersApp>();
                logger.Info("REFRESHING NETWORK PRINTERS");

                // The flags are set before the wrapper refresh so that any rebuild from this point
                // on already sees them.
                _firstRefresh = true;
                _uiRefresh = true;

                // Requests a full rediscovery limited to network connections.
                PrinterServicesWrapper.RefreshPrinterServicesWrapper(PrinterConnections.Network, RefreshInstalledPrintersMode.Full, true);

                AnalyticsService.TrackEvent("Main screen. Refresh button clicked", null);
            }

        }

        /// <summary>
        /// Validates the edited display name in a fixed order; only the first failing rule is
        /// reported. On failure the model's name is put back from PrinterBeingRenamed. On success
        /// the name is saved through the manual device watcher. The analytics event and the
        /// clearing of PrinterBeingRenamed happen in both cases.
        /// </summary>
        protected override void RenamePrinter(object renamedPrinterObject)
        {
            var printerInfo = renamedPrinterObject as PrinterInfoModel;
            if (printerInfo == null)
                return;

            var isError = false;
            // Custom Validation.
            if (string.IsNullOrWhiteSpace(printerInfo.PrinterDisplayName))
            {
                UserInteraction.ShowError(Resources.AddPrinter_Form_Bad_Printer_Name_Value);
                isError = true;
            }
            else if (!AddManualPrinterDialog.IsValidDisplayName(printerInfo.PrinterDisplayName))
            {
                UserInteraction.ShowError(Resources.AddPrinter_Form_Bad_Printer_Name_Value);
                isError = true;
            }
            else if (printerInfo.PrinterDisplayName.Length > AddManualPrinterDialog.MaxDisplayNameLength)
            {
                UserInteraction.ShowError(Resources.AddPrinter_Form_Bad_Printer_Name_Length);
                isError = true;
            }
            else if (PrinterInfoCollection.Any(p => p.PrinterDisplayName.Equals(printerInfo.PrinterDisplayName, StringComparison.OrdinalIgnoreCase) && printerInfo.PrinterName != p.PrinterName))
            {
                // Names are compared case-insensitively and only against other printers. Renaming
                // to "office" fails if a different PrinterName already shows "Office", but
                // changing the letter case of the printer's own name passes.
                UserInteraction.ShowError(Resources.AddPrinter_Form_Bad_Printer_Name_Already_Exists);
                isError = true;
            }
            if (isError)
            {
                // Restore previous printer name
                var modelInfo = PrinterInfoCollection.FirstOrDefault(p => printerInfo.PrinterName == p.PrinterName);
                // The lookup is by PrinterName, so it usually finds the same object being edited.
                // If PrinterBeingRenamed is null, the rejected name stays on screen.
                if (modelInfo != null && PrinterBeingRenamed != null)
                {
                    modelInfo.PrinterDisplayName = PrinterBeingRenamed.PrinterDisplayName;
                }
            }
            else
            {
                // Update display name in local data collection and save.
                PrintersDiscovery.ManualDeviceWatcher.AddOrUpdateManualPrinterEntry(printerInfo.DriverName, printerInfo.PrinterName,
                        printerInfo.HostNameOrIpAddress, printerInfo.PrinterDisplayName);
            }

            // Recorded even when validation failed and the name was restored.
            AnalyticsService.TrackEvent("Main screen. User renames printer", "Networked printer");
            PrinterBeingRenamed = null;
        }

        /// <summary>
        /// Rebuilds the whole collection from discovery results. Only network, non-temporary,
        /// Syranex printers are kept. Manual entries are listed first, then Bonjour entries, then
        /// everything is sorted by IsDirectPrinter descending and by display name.
        /// </summary>
        protected override void UpdatePrinterList(List<PrinterNameWithContext> printerNamesWithContexts)
        {
            // Ensures UpdatePrinter and the upgrade data exist before the loop uses them.
            InitializeUpdatePrinterAndUserSettings();

            if (_firstRefresh)
            {
                // Only on first-refresh passes. This pings every non-Bonjour upgradable printer
                // with a 1000 ms timeout, so the first rebuild can take about a second longer per
                // such printer.
                _onlineStatusPrinters = GetUpgradablePrintersConnectionStatus(printerNamesWithContexts);
            }

            var manualPrinters = new List<PrinterInfoModel>();
            var bonjourPrinters = new List<PrinterInfoModel>();

            foreach (var printerNameWithContext in printerNamesWithContexts)
            {
                var networkducationPrinterDiscoveryInfo = printerNameWithContext as INetworkPrinterDiscoveryInfo;
                if (networkducationPrinterDiscoveryInfo == null)
                {
                    // only use printers with network context
                    continue;
                }

                var printerName = networkducationPrinterDiscoveryInfo.PrinterName;

                if (ManualDeviceWatcher.IsTemporaryPrinter(printerName))
                {
                    // Skip temporary manual printers, they are used only for
                    // test connection.
                    continue;
                }

                var driverName = networkducationPrinterDiscoveryInfo.DriverName;
                // Looked up by driver name for every kept entry, before the Syranex filter below
                // may drop it.
                var imageData = PrinterServicesWrapper.GetPrinterImage(driverName);
                var isUpgradableNetworkPrinter = IsUpgradableNetworkPrinter(driverName);

                var isProtocolTypeNotValid = false;
                var printerComboboxModelInfo = PrinterServicesWrapper.GetPrinterComboboxFromPrinterContext(printerNameWithContext, false, out isProtocolTypeNotValid);
                // A null result or a non-Syranex printer is left out of the list completely.
                if (printerComboboxModelInfo == null || !printerComboboxModelInfo.IsSyranex)
                {
                    continue;
                }
                // Manual entries show their user-defined name and host.
                var printerDisplayName = networkducationPrinterDiscoveryInfo.UserDefinedPrinterName;
                var hostnameOrIpAddress = networkducationPrinterDiscoveryInfo.HostName;
                var showUserDefinedName = true;
                if (networkducationPrinterDiscoveryInfo.IsBonjour)
                {
                    // Everything prior to the first "." (period) in a bonjour network printer name is the actual
                    // user defined name. This is how the PICL printer driver wants us to filter these names.
                    printerDisplayName = networkducationPrinterDiscoveryInfo.NetworkServicePortionOfPrinterName;
                    // With a null host, StatusCheck skips pinging these entries.
                    // IsNetworkPrinterConnected also returns false for them at the IP check,
                    // without showing a dialog.
                    hostnameOrIpAddress = null;
                    showUserDefinedName = false;
                }

                PrinterInfoModel printerInfoModel = null;

                // Upgradable drivers take their online flag from the cache, defaulting to false.
                // The argument after the first true is whether the installed printer interface
                // implements IUpgradablePrinter.
                if (isUpgradableNetworkPrinter)
                {
                    var iUpgradablePrinter = PrinterServicesWrapper.InstalledPrinters.GetPrinterInterface(printerName) as IUpgradablePrinter;
                    var isOnline = false;
                    if (_onlineStatusPrinters != null && _onlineStatusPrinters.ContainsKey(printerNameWithContext))
                    {
                        isOnline = _onlineStatusPrinters[printerNameWithContext];
                    }

                    printerInfoModel = new PrinterInfoModel(printerName, printerComboboxModelInfo.DriverName,
                                                            printerDisplayName, hostnameOrIpAddress, imageData, showUserDefinedName, "",
                                                            true, iUpgradablePrinter != null, null, isOnline, false );
                }
                else
                {
                    // Non-upgradable drivers pass false where the upgradable flag goes and are
                    // always built as online.
                    printerInfoModel = new PrinterInfoModel(printerName, printerComboboxModelInfo.DriverName,
                                                                printerDisplayName, hostnameOrIpAddress, imageData, showUserDefinedName, "",
                                                                true, false, null, true, false );
                }

                // A context that is neither manual nor Bonjour still gets a model built but is
                // added to neither list, so it is not shown.
                if (networkducationPrinterDiscoveryInfo.IsManual)
                {
                    manualPrinters.Add(printerInfoModel);
                }
                else if (networkducationPrinterDiscoveryInfo.IsBonjour)
                {
                    bonjourPrinters.Add(printerInfoModel);
                }

                if (isUpgradableNetworkPrinter)
                {
                    // Firmware info is read from the printer only when it is online. Offline
                    // entries are marked not upgradable and their update tool is set to not
                    // available.
                    if (printerInfoModel.IsOnline)
                    {
                        var printerFirmwareInfo = UpdatePrinter.GetUpgradeInfoFromPrinterName(printerInfoModel);

                        printerInfoModel.SetPrinterUpgradeInfo(printerFirmwareInfo);

                        // A null firmware result, or a version below the minimum for this driver,
                        // marks the entry not upgradable.
                        if (printerFirmwareInfo != null && UpdatePrinter.IsFirmwareAtMinimumVersionToUpdate(driverName, printerFirmwareInfo.FirmwareVersionNumber))
                        {
                            // On the first automatic rebuild, before any refresh click,
                            // _firstRefresh is true and _uiRefresh is false, so this step is
                            // skipped. PrinterFWUpdateUI still sets a state for the entry after
                            // the loop.
                            if (!_firstRefresh || _uiRefresh)
                            {
                                ConfigureUiForPrinterUpdateProcess(printerInfoModel);
                            }
                        } 
                        else
                        {
                            printerInfoModel.IsFirmwareUpgradable = false;
                        }
                    } 
                    else
                    {
                        printerInfoModel.IsFirmwareUpgradable = false;
                        printerInfoModel.SetUpdateFwUiToolState(UiToolState.Initial_UpdateNotAvailable);
                    }
                }
            }

            // When the same PrinterName appears in both lists, the Bonjour entry is kept and every
            // manual copy is dropped.
            RemoveIdenticalBonjourPrintersFromManualList(bonjourPrinters, manualPrinters);

            TestConnectionColumnVisibility = manualPrinters.Any() ? Visibility.Visible : Visibility.Collapsed;
            DeleteButtonColumnWidth = bonjourPrinters.Any() ? 140 : 85;

            // Update the consolidated PrinterInfoModel collection
            var list = new List<PrinterInfoModel>();
            list.AddRange(manualPrinters);
            list.AddRange(bonjourPrinters);
            // A new collection instance is assigned on each rebuild. Entries with IsDirectPrinter
            // true come first, each group ordered by display name. For example, (false,"Alpha"),
            // (true,"Zeta") and (true,"Beta") end up as Beta, Zeta, Alpha.
            PrinterInfoCollection = new ObservableCollection<PrinterInfoModel>(list.OrderByDescending(p => p.IsDirectPrinter).ThenBy(p => p.PrinterDisplayName));


            // The selection is matched by PrinterName because the model objects were all
            // recreated.
            if (PrinterInfoModel != null)
            {
                PrinterInfoModel = PrinterInfoCollection.FirstOrDefault(x => string.Equals(x.PrinterName, PrinterInfoModel.PrinterName));
            }
            else
            {
                PrinterInfoModel = PrinterInfoCollection.FirstOrDefault();
            }

            // Runs after the new collection is assigned, because it prunes settings by checking
            // membership in that collection.
            RemoveDeletedBonjourPrintersFromPrinterVersionSettings();
            // Re-applies an update tool state to every upgradable entry, including those whose
            // configuration was skipped in the loop.
            PrinterFWUpdateUI();

            // The counts event is sent once per first pass. Clearing the flag here means later
            // rebuilds reuse the cached online status.
            if (_firstRefresh)
            {
                _firstRefresh = false;
                AnalyticsService.TrackEvent("Main screen. Managed network printers", $"Bonjour: {bonjourPrinters.Count}, Manual: {manualPrinters.Count}, Bonjour-cached: {BonjourDeviceWatcher.BonjourCachedCount}");
            }
        }

        /// <summary>
        /// Layout: failure header, blank line, exception message, then the inner exception's
        /// message after a blank line when there is one, then a blank line and the recovery text.
        /// </summary>
        internal static string BuildTestConnectionExceptionErrorMessage(Exception exception)
        {
            var sb = new StringBuilder();
            sb.Append(Resources.TestConnection_Failure);
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append(exception.Message);
            if (exception.InnerException != null)
            {
                sb.Append(Environment.NewLine);
                sb.Append(Environment.NewLine);
                sb.Append(exception.InnerException.Message);
            }
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append(Resources.TestConnection_Failure_Recovery_Message);
            return sb.ToString();
        }

        /// <summary>
        /// The status is shown through its enum name, for example TimedOut.
        /// </summary>
        internal static string BuildTestConnectionPingReplyErrorMessage(IPStatus ipStatus)
        {
            var sb = new StringBuilder();
            sb.Append(Resources.TestConnection_Failure);
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append(string.Format(Resources.TestConnection_Failure_Reason_IPStatus, ipStatus.ToString()));
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append(Resources.TestConnection_Failure_Recovery_Message);
            return sb.ToString();
        }

        internal static string BuildTestConnectionBidiErrorMessage()
        {
            var sb = new StringBuilder();
            sb.Append(Resources.TestConnection_Failure);
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append(Resources.TestConnection_Failure_Reason_Bidi_Failure);
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append(Resources.TestConnection_Failure_Bidi_Recovery_Message);
            return sb.ToString();
        }

        /// <summary>
        /// Adds each error's message, plus its exception's message when present, each followed by a
        /// blank line. An empty list yields just the header and the recovery text.
        /// </summary>
        internal static string BuildTestConnectionCommunicationErrorsMessage(List<PrinterCommunicationError> printerCommunicationErrors)
        {
            var sb = new StringBuilder();
            sb.Append(Resources.TestConnection_Failure);
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            foreach (var printerCommunicationError in printerCommunicationErrors)
            {
                sb.Append(printerCommunicationError.Message);
                sb.Append(Environment.NewLine);
                sb.Append(Environment.NewLine);
                if (printerCommunicationError.Exception != null)
                {
                    sb.Append(printerCommunicationError.Exception.Message);
                    sb.Append(Environment.NewLine);
                    sb.Append(Environment.NewLine);
                }
            }
            sb.Append(Resources.TestConnection_Failure_Recovery_Message);
            return sb.ToString();
        }

        internal static string BuildTestConnectionUnknownErrorMessage()
        {
            var sb = new StringBuilder();
            sb.Append(Resources.TestConnection_Failure);
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append(Resources.TestConnection_Failure_Reason_Unknown);
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append(Resources.TestConnection_Failure_Recovery_Message);
            return sb.ToString();
        }

        /// <summary>
        /// Used as the main dialog text, while the specific failure message goes into the
        /// more-details part.
        /// </summary>
        internal static string BuildTestConnectionGenericFailureMessage()
        {
            var sb = new StringBuilder();
            sb.Append(Resources.TestConnection_Failure);
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append(Resources.TestConnection_Failure_Recovery_Message);
            return sb.ToString();
        }

        /// <summary>
        /// Shows the add dialog modally and does nothing unless it reports a successful OK. The
        /// name and IP are read from the dialog's text boxes after it closes. Any exception while
        /// adding, such as the new printer not being found, is logged and shown as a generic
        /// failure with details.
        /// </summary>
        private void AddNetworkPrinter(object parameter)
        {
            var addManualPrinterDialog = new AddManualPrinterDialog(this.PrinterServicesWrapper, SupportedPrinterNames);
            var addPrinterModalDialog = ModalDialogHelper.CreateDialog(addManualPrinterDialog);
            addPrinterModalDialog.Title = Resources.AddPrinter_Title;
            addPrinterModalDialog.ShowDialog();
            if (addManualPrinterDialog.OkClickedSuccess)
            {
                using (WaitStateManager.StartWaitState())
                {
                    var userPrinterName = addManualPrinterDialog.UserPrinterNameTextBox.Text;
                    var ipAddress = addManualPrinterDialog.IPAddressTextBox.Text;

                    try
                    {
                        var printerDisplayName = AddSingleManualPrinter(userPrinterName, ipAddress);

                        // The value passed is the system printer name returned by
                        // AddSingleManualPrinter. The printer already exists at this point, so the
                        // bidi lookup by name can find it. With the dialog flag set, the user
                        // always sees either a success message or a failure message.
                        IsNetworkPrinterConnected(printerDisplayName, ipAddress, showErrorDialog: true, timeout: 1000);
                    }
                    catch (Exception ex)
                    {
                        var logger = BWServiceLocator.Current.GetLogger<MWNetworkPrintersApp>();
                        logger.Error("Unable to add manual network printer.", ex);

                        var mainMessage = BuildTestConnectionGenericFailureMessage();
                        var moreDetails = BuildTestConnectionExceptionErrorMessage(ex);
                        UserInteraction.ShowErrorWithMoreDetails(mainMessage, moreDetails);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the support flags and the update tool state for one printer. A printer found
        /// offline, or reported offline by the up-to-date check, ends as not available, overriding
        /// the state set just before. Any exception also leaves it as not available.
        /// </summary>
        private void ConfigureUiForPrinterUpdateProcess(PrinterInfoModel printerInfoModel)
        {
            string printerName = printerInfoModel.PrinterName;

            try
            {
                var notSupportLabelLibraryUpgrade = false;
                var notSupportFirmwareUpgrade = false;
                var printerIsOffline = false;

                if (printerInfoModel.IsOnline)
                {
                    // The out flags are filled by UpdatePrinter but are not read here; only the
                    // returned values are stored on the model.
                    printerInfoModel.OnlySupportsLabelLibraryUpgrades = UpdatePrinter.DoesPrinterSupportOnlyYBUpgrade(printerInfoModel, out notSupportLabelLibraryUpgrade);

                    printerInfoModel.OnlySupportsFirmwareUpgrades = UpdatePrinter.DoesPrinterSupportOnlyFirmwareUpgrade(printerInfoModel, out notSupportFirmwareUpgrade);

                    // This check can report the printer offline through its out parameter, even
                    // though IsOnline was true.
                    if (UpdatePrinter.AreUpgradesUpToDate(printerInfoModel, UpdateType.FIRMWARE, _printerUpgradeInfoDtos, out printerIsOffline))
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
                    printerIsOffline = true;
                }

                if (printerIsOffline)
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
        /// A parameter that is not a PrinterInfoModel is logged and thrown. Otherwise the user must
        /// confirm. Then the printer's version settings entry is removed and saved, the manual
        /// watcher forgets it, and the row is removed from the visible collection without a full
        /// rebuild.
        /// </summary>
        private void DeleteNetworkPrinter(object obj)
        {
            var printerInfoModel = obj as PrinterInfoModel;
            if (printerInfoModel == null)
            {
                var message = $"In {nameof(NetworkPrintersViewModel)}.cs, {nameof(StatusCheck)}(), cannot cast object (null) as {nameof(PrinterInfoModel)}";
                var logger = BWServiceLocator.Current.GetLogger<MWNetworkPrintersApp>();
                logger.Error(message);
                throw new NullReferenceException(message);
            }


            var answer = UserInteraction.ShowYesNoQuestion(Resources.Prompt_ForgetPrinter);
            if (!answer)
                return;

            var printerVersionSettings = BWServiceLocator.Current.GetInstance<PrinterVersionSettings>();
            printerVersionSettings.RemoveValue(printerInfoModel.PrinterName);
            printerVersionSettings.SaveToStorage();

            ManualDeviceWatcher.RemovePrinter(printerInfoModel.PrinterName);
            PrinterInfoCollection.Remove(printerInfoModel);
            AnalyticsService.TrackEvent("Main screen. Printer deleted", "Networked printer");
        }

        /// <summary>
        /// Removes version settings for printers no longer in the collection, except names
        /// containing "USB", which is a case-sensitive match. Storage is written only when
        /// something was removed. Exceptions are logged and swallowed so a rebuild is not
        /// interrupted.
        /// </summary>
        private void RemoveDeletedBonjourPrintersFromPrinterVersionSettings()
        {
            try
            {
                var printerVersionSettings = BWServiceLocator.Current.GetInstance<PrinterVersionSettings>();
                var printersFirmwareInfo = printerVersionSettings?.GetAllPrintersFirmwareInfo();

                var changesMade = false;
                if (printersFirmwareInfo != null)
                {
                    foreach (PrinterFirmwareInfo printerFirmwareInfo in printersFirmwareInfo)
                    {
                        var printerInfoModel = PrinterInfoCollection.FirstOrDefault(x => string.Equals(x.PrinterName, printerFirmwareInfo.PrinterName));
                        // If settings hold "PrinterA" and "USB-Label" and the collection has
                        // neither, only "PrinterA" is removed.
                        if (printerInfoModel == null && !printerFirmwareInfo.PrinterName.Contains("USB"))
                        {
                            printerVersionSettings.RemoveValue(printerFirmwareInfo.PrinterName);
                            changesMade = true;
                        }
                    }
                }

                if (changesMade)
                {
                    printerVersionSettings.SaveToStorage();
                }
            }
            catch (Exception ex)
            {
                var message = $"In {nameof(NetworkPrintersViewModel)}.cs, {nameof(RemoveDeletedBonjourPrintersFromPrinterVersionSettings)}(), exception " + ex.Message;
                var logger = BWServiceLocator.Current.GetLogger<MWNetworkPrintersApp>();
                logger.Error(message);
            }
        }

        /// <summary>
        /// Builds the online map for network contexts with upgradable drivers only. Bonjour entries
        /// keep the discovery's IsOnline. Other entries are probed with ping and bidi, with no
        /// dialog and a 1000 ms timeout. Each probe also records a test-connection analytics event.
        /// </summary>
        private Dictionary<PrinterNameWithContext, bool> GetUpgradablePrintersConnectionStatus(List<PrinterNameWithContext> printerNamesWithContexts)
        {
            var onlineStatusPrinters = new Dictionary<PrinterNameWithContext, bool>();

            foreach (var printerNameWithContext in printerNamesWithContexts)
            {
                var networkPrinterDiscoveryInfo = printerNameWithContext as INetworkPrinterDiscoveryInfo;
                if (networkPrinterDiscoveryInfo == null)
                {
                    // only use printers with network context
                    continue;
                }

                if (IsUpgradableNetworkPrinter(networkPrinterDiscoveryInfo.DriverName))
                {
                    var isOnline = printerNameWithContext.IsOnline;
                    //TORVOVO-6078, for Bonjour printers, perform quick ping to offline printer is NOT needed,
                    //this check could result in over 10s extra wait (on each printer) which may not be acceptable to end users
                    if (!networkPrinterDiscoveryInfo.IsBonjour)
                    {
                        isOnline = IsNetworkPrinterConnected(networkPrinterDiscoveryInfo.PrinterName, networkPrinterDiscoveryInfo.HostName, false, 1000, true);
                    }
                    onlineStatusPrinters.Add(printerNameWithContext, isOnline);
                }
            }

            return onlineStatusPrinters;
        }

        /// <summary>
        /// Safe to call repeatedly: each piece is created only when still missing. Only
        /// WebException is caught around the app store call; other exceptions reach the caller.
        /// </summary>
        private void InitializeUpdatePrinterAndUserSettings()
        {
            if (UpdatePrinter == null)
            {
                UpdatePrinter = new UpdatePrinter(this.PrinterServicesWrapper);
            }

            if (this.UserSettingsManager == null)
            {
                this.UserSettingsManager = new UserSettingsManager(NetworkPrintersApp.Current);
                this.UserSettingsManager.LoadFromStorage();
            }

            // Checking the data for null makes the fetch happen once per view model. A failed
            // fetch stores an empty list so later calls do not retry.
            if (_appStoreManager != null && _printerUpgradeInfoDtos == null)
            {
                try
                {
                    _printerUpgradeInfoDtos = _appStoreManager.GetPrinterUpgradeInfosFromAppStore();
                }
                catch (WebException ex)
                {
                    string errorMessage = "cannot get printer information from App Store API, exception: " + ex.Message;
                    var logger = BWServiceLocator.Current.GetLogger<MWNetworkPrintersApp>();
                    logger.Error(errorMessage);

                    _printerUpgradeInfoDtos = new List<PrinterUpgradeInfoDto>();
                }
            }
        }

        /// <summary>
        /// For each upgradable entry: an offline entry is set to not available, and an online one
        /// gets its support flags and an up-to-date or update-available state. Unlike the rebuild
        /// loop, there is no minimum-version check here. Each entry has its own try/catch, so one
        /// failure does not stop the rest.
        /// </summary>
        private void PrinterFWUpdateUI()
        {
            foreach (var printerInfoModel in PrinterInfoCollection)
            {
                if (!IsUpgradableNetworkPrinter(printerInfoModel.DriverName))
                {
                    continue;
                }

                try
                {
                    var printerIsOffline = false;
                    if (printerInfoModel.IsOnline)
                    {
                        var notSupportLabelLibraryUpgrade = false;
                        printerInfoModel.OnlySupportsLabelLibraryUpgrades = UpdatePrinter.DoesPrinterSupportOnlyYBUpgrade(printerInfoModel, out notSupportLabelLibraryUpgrade);

                        var notSupportFirmwareUpgrade = false;
                        printerInfoModel.OnlySupportsFirmwareUpgrades = UpdatePrinter.DoesPrinterSupportOnlyFirmwareUpgrade(printerInfoModel, out notSupportFirmwareUpgrade);

                        if (UpdatePrinter.AreUpgradesUpToDate(printerInfoModel, UpdateType.FIRMWARE, _printerUpgradeInfoDtos, out printerIsOffline))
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
                        printerIsOffline = true;
                    }

                    if (printerIsOffline)
                    {
                        printerInfoModel.SetUpdateFwUiToolState(UiToolState.Initial_UpdateNotAvailable);
                    }
                }
                catch (Exception)
                {
                    printerInfoModel.SetUpdateFwUiToolState(UiToolState.Initial_UpdateNotAvailable);
                }
            }
        }

        /// <summary>
        /// For every Bonjour entry, removes manual entries with the same PrinterName.
        /// </summary>
        private void RemoveIdenticalBonjourPrintersFromManualList(List<PrinterInfoModel> bonjourPrinters, List<PrinterInfoModel> manualPrinters)
        {
            foreach (var printer in bonjourPrinters)
            {
                var identicalPrinters = manualPrinters.Where(x => x.PrinterName == printer.PrinterName);
                // Materialising the matches before removing avoids changing manualPrinters while
                // the deferred Where is still enumerating it.
                var itemsToRemove = identicalPrinters.ToList();

                foreach (var item in itemsToRemove)
                {
                    manualPrinters.Remove(item);
                }
            }
        }

        /// <summary>
        /// Looks up the printer among the installed network printers. When the entry has a host,
        /// the printer is probed with ping and bidi; otherwise the discovery's online flag is used.
        /// An offline printer returns early and its widgets are left unchanged. Every exception,
        /// including the thrown NullReferenceException, ends in the catch and is shown as an error
        /// dialog.
        /// </summary>
        private void StatusCheck(object obj)
        {
            try
            {
                var printerInfoModel = obj as PrinterInfoModel;

                using (WaitStateManager.StartWaitState())
                {
                    var logger = BWServiceLocator.Current.GetLogger<MWNetworkPrintersApp>();
                    logger.Info("STATUS CHECKING NETWORK PRINTERS");

                    // Do online/offline status check.
                    if (printerInfoModel == null)
                    {
                        var message = $"In {nameof(NetworkPrintersViewModel)}.cs, {nameof(StatusCheck)}(), cannot cast object (null) as {nameof(PrinterInfoModel)}";
                        logger.Error(message);
                        throw new NullReferenceException(message);
                    }

                    // Verify if printer is still installed
                    var installedPrinters = this.PrinterServicesWrapper.InstalledPrinters.GetDiscoveredPrinterNamesWithContext(null); //all network installed printers
                    var printerWithContexts = installedPrinters?.FirstOrDefault(p => p.PrinterName == printerInfoModel.PrinterName);
                    if (printerWithContexts == null)
                    {
                        //this should never happen, because whenever user clicked "Delete Printer" button, list will be refreshed.
                        //return without further checking the printer's connection, since the printer has been removed from the list
                        return;
                    }

                    var printerIsOnline = printerWithContexts.IsOnline;
                    // Bonjour entries have a null host, so their status comes from discovery
                    // alone.
                    if (!string.IsNullOrWhiteSpace(printerInfoModel.HostNameOrIpAddress))
                    {
                        // Uses the defaults, so no dialog is shown and bidi is included; an
                        // analytics event is still recorded.
                        printerIsOnline = IsNetworkPrinterConnected(printerInfoModel.PrinterName, printerInfoModel.HostNameOrIpAddress);
                    }

                    // Do NOT do update checks if the printer has no paper or is otherwise out of service (ie head open).
                    if (!printerIsOnline)
                        return;
                }

                // Runs outside the wait state and for any online entry, without the driver check
                // that TestNetworkPrinterConnection applies.
                UpdateUiUpgradeWidgets(printerInfoModel);
            }
            catch (Exception ex)
            {
                BWServiceLocator.Current.GetUserInteractionService().ShowError("Error while checking status of printer: " + ex.Message, "Status Check");
            }
        }

        /// <summary>
        /// A null or non-model parameter is ignored silently. With the dialog flag set, the user
        /// sees the outcome. Upgrade widgets are refreshed only when the printer is connected and
        /// its driver is upgradable. A Bonjour entry has no host, so the probe returns false before
        /// any dialog or analytics.
        /// </summary>
        private void TestNetworkPrinterConnection(object obj)
        {
            using (WaitStateManager.StartWaitState())
            {
                var printerInfoModel = obj as PrinterInfoModel;
                if (printerInfoModel != null)
                {
                    var logger = BWServiceLocator.Current.GetLogger<MWNetworkPrintersApp>();
                    logger.Info("TESTING PRINTER CONNECTION, NAME: " + printerInfoModel.PrinterName);
                    if (IsNetworkPrinterConnected(printerInfoModel.PrinterName, printerInfoModel.HostNameOrIpAddress, true) && IsUpgradableNetworkPrinter(printerInfoModel.DriverName))
                    {
                        //update printer fw info, do fw up-to-dated check
                        UpdateUiUpgradeWidgets(printerInfoModel);
                    }
                }
            }
        }

        /// <summary>
        /// Reads firmware info fresh from the printer. A version of "0.0" is treated as no info and
        /// sets the update tool to not available. Otherwise the firmware and label library versions
        /// and dates are copied to the model, then the up-to-date check picks the state, and an
        /// offline report from that check overrides it.
        /// </summary>
        private void UpdateUiUpgradeWidgets(PrinterInfoModel printerInfoModel)
        {
            // Gets the printer firmware information directly from the printer.
            var printerFirmwareInfo = UpdatePrinter.RefreshPrinterFirmwareInfoFromPrinterName(printerInfoModel);
            if (printerFirmwareInfo.FirmwareVersionNumber.Equals("0.0"))
            {
                printerInfoModel.SetUpdateFwUiToolState(UiToolState.Initial_UpdateNotAvailable);
            }
            else
            {
                printerInfoModel.FwInfoText = printerFirmwareInfo.FirmwareVersionNumber;
                printerInfoModel.FwInfoDate = printerFirmwareInfo.FirmwareUpgradeDate;
                printerInfoModel.YbInfoText = printerFirmwareInfo.LabelLibraryVersionNumber;
                printerInfoModel.YbInfoDate = printerFirmwareInfo.LabelLibraryUpgradeDate;

                var printerIsOffline = false;
                if (UpdatePrinter.AreUpgradesUpToDate(printerInfoModel, UpdateType.FIRMWARE, _printerUpgradeInfoDtos, out printerIsOffline))
                {
                    printerInfoModel.SetUpdateFwUiToolState(UiToolState.FirmwareUpToDate);
                }
                else
                {
                    printerInfoModel.SetUpdateFwUiToolState(UiToolState.Initial_UpdateAvailable);
                }

                if (printerIsOffline)
                {
                    printerInfoModel.SetUpdateFwUiToolState(UiToolState.Initial_UpdateNotAvailable);
                }
            }
        }

        /// <summary>
        /// Returns true only when no failure message was built. The steps are a name check, an IP
        /// literal check, a ping, and then, when withBidi is set and the printer is bidirectional,
        /// a supply info query. The two early returns come before the try/finally, so they record
        /// no analytics event. The timeout is in milliseconds.
        /// </summary>
        private bool IsNetworkPrinterConnected(string printerName, string ipAddress, bool showErrorDialog = false, int timeout = 1000, bool withBidi = true)
        {
            string mainMessage = null;

            // Do no have to worry about bonjour printers, they are handled automatically
            // by operating system, so assume it is connected without verifying.
            if (printerName == null || string.IsNullOrWhiteSpace(printerName))
            {
                return false;
            }

            if (!IsIpAddressValid(ipAddress))
            {
                return false;
            }

            // This generic text is the first argument to every error dialog below; the specific
            // message is passed as the details.
            var moreDetails = BuildTestConnectionGenericFailureMessage();

            try
            {
                // First step is to verify we can ping the IP address
                // provided by user.
                try
                {
                    List<PrinterCommunicationError> printerCommunicationErrors = null;

                    PingReply pingReply;
                    // The elapsed time is measured only so it can be logged with the ping status.
                    var startDateTime = DateTime.Now;
                    using (var ping = new Ping())
                    {
                        pingReply = ping.Send(ipAddress, timeout);
                        var elapsed = DateTime.Now.Subtract(startDateTime).TotalMilliseconds;
                        var logger = BWServiceLocator.Current.GetLogger<MWNetworkPrintersApp>();
                        logger.Info($"Printer pinged: {printerName}, IP Address: {ipAddress}, status: {pingReply.Status}, elapsed time: {(int)elapsed}ms");
                    }

                    if (pingReply == null)
                    {
                        mainMessage = BuildTestConnectionUnknownErrorMessage();
                    }
                    else if (pingReply.Status != IPStatus.Success)
                    {
                        // For example, a TimedOut status produces a message naming TimedOut.
                        mainMessage = BuildTestConnectionPingReplyErrorMessage(pingReply.Status);
                    }
                    else
                    {
                        // Take another more in depth step to make sure the printer at the IP address
                        // is right. This will also help us determine if there is some communication problem
                        // we don't even know about yet.
                        if (withBidi)
                        {
                            // Only want to do this if printer supports bidi. This is also used to allow
                            // testing before adding new printer. New printer has to be added first because
                            // bidi will always look up the printer by name when talking to it. Since there
                            // is no printer with this name yet, this call will either throw or try and talk
                            // to the wrong printer that is already added.
                            var printer = this.PrinterServicesWrapper.GetPrinterByName(printerName);
                            // A non-bidirectional printer counts as reachable on ping alone,
                            // because the empty error list set below leads to the success branch.
                            if (printer.IsBidirectional)
                            {
                                // A null result sets the bidi failure message. A non-null result
                                // leaves the outcome to the errors list that is returned: null
                                // means unknown error, non-empty means the errors are listed, and
                                // empty means success.
                                var supplyInfo = this.PrinterServicesWrapper.GetSupplyInfoFromPrinter(printerName,
                                        out printerCommunicationErrors,
                                        false,
                                        false,
                                        NetworkPrintersAppName);
                                if (supplyInfo == null)
                                {
                                    mainMessage = BuildTestConnectionBidiErrorMessage();
                                    var logger = BWServiceLocator.Current.GetLogger<MWNetworkPrintersApp>();
                                    logger.Info($"Printer pinged successfully but did not return bidi, name: {printerName}, IP address: {ipAddress}");
                                }
                            }
                            else
                            {
                                printerCommunicationErrors = new List<PrinterCommunicationError>();
                            }
                        }
                        else
                        {
                            printerCommunicationErrors = new List<PrinterCommunicationError>();
                        }
                    }

                    // Branch order matters: an existing message wins, then a null error list
                    // becomes an unknown error, then non-empty errors are listed, and only an
                    // empty list is success.
                    if (mainMessage != null)
                    {
                        // We should not even get here if IP is invalid, this would come from exception if firewall
                        // actually denies access.
                        if (showErrorDialog)
                            UserInteraction.ShowErrorWithMoreDetails(moreDetails, mainMessage);
                    }
                    else if (printerCommunicationErrors == null)
                    {
                        mainMessage = BuildTestConnectionUnknownErrorMessage();
                        if (showErrorDialog)
                            UserInteraction.ShowErrorWithMoreDetails(moreDetails, mainMessage);
                    }
                    else if (printerCommunicationErrors.Count > 0)
                    {
                        // This will never fire because of the exception code.
                        mainMessage = BuildTestConnectionCommunicationErrorsMessage(printerCommunicationErrors);
                        if (showErrorDialog)
                            UserInteraction.ShowErrorWithMoreDetails(moreDetails, mainMessage);
                    }
                    else
                    {
                        //this happens during any other refresh as well
                        if (showErrorDialog)
                            UserInteraction.ShowMessage(Resources.TestConnection_Success);
                    }
                }
                catch (Exception exception)
                {
                    // Only need to catch exceptions if we want to look
                    // at IP from a new printer. No exceptions possible
                    // if IP comes from a printer already installed since
                    // we already know a port exists. SNMP protocol
                    // exception will always be thrown when accessing
                    // these IP's even if printer does not exist.
                    var exceptionMessage = mainMessage = BuildTestConnectionExceptionErrorMessage(exception);
                    if (showErrorDialog)
                        UserInteraction.ShowErrorWithMoreDetails(moreDetails, exceptionMessage);
                }
            }
            finally
            {
                // Recorded on every call that passes the name and IP checks, including background
                // probes from refresh and status checks, always under the test-connection event
                // name.
                if (mainMessage != null)
                {
                    AnalyticsService.TrackEvent("Main screen. Test connection button clicked", "Failure");
                }
                else
                {
                    AnalyticsService.TrackEvent("Main screen. Test connection button clicked", "Success");
                }
            }
            return mainMessage == null;
        }

        private bool IsIpAddressValid(string ipAddress)
        {
            IPAddress address = null;
            // Null or empty input is rejected before parsing; the parsed address itself is not
            // used.
            return !string.IsNullOrEmpty(ipAddress) && IPAddress.TryParse(ipAddress, out address);
        }

        /// <summary>
        /// True when the driver name matches any of the six printer checks. Both the list rebuild
        /// and the connection handlers rely on it to decide whether firmware work is done.
        /// </summary>
        private static bool IsUpgradableNetworkPrinter(string driverName)
        {
            return (driverName.IsBradyi7500Printer() || driverName.IsSyranexJ7300Printer()
                                || driverName.IsSyranexM811JPrinter() || driverName.IsBradyi3311Printer()
                                || driverName.IsBradyi4311Printer() || driverName.IsBradyi5311Printer());
        }

        /// <summary>
        /// A parameter that is not a PrinterInfoModel is logged and thrown; otherwise the whole
        /// update is handed to UpdatePrinter.
        /// </summary>
        private void UpdatePrinterWithDownload(object obj)
        {
            var printerInfoModel = obj as PrinterInfoModel;
            if (printerInfoModel == null)
            {
                string message = $"In {nameof(NetworkPrintersViewModel)}.cs, {nameof(UpdatePrinterWithDownload)}(), cannot cast object (null) as {nameof(PrinterInfoModel)}";
                var logger = BWServiceLocator.Current.GetLogger<MWNetworkPrintersApp>();
                logger.Error(message);
                throw new NullReferenceException(message);
            }

            UpdatePrinter.UpdatePrinterProcess(printerInfoModel);
        }
        /// <summary>
        /// Re-runs discovery for the manual provider, finds the new context by user name and IP,
        /// and builds a model for it. The model is inserted at the top and selected. Firmware info
        /// is read only when the printer is online and upgradable. The method returns the system
        /// printer name, and throws InvalidOperationException when no matching context appears.
        /// </summary>
        private string AddSingleManualPrinter(string userPrinterName, string ipAddress)
        {
            var logger = BWServiceLocator.Current.GetLogger<MWNetworkPrintersApp>();
            logger.Info($"Adding manual printer for '{userPrinterName}' ({ipAddress})...");

            // Use this force applications to receive the associated
            // PrinterListChanged event. Manual printers are managed by
            // application level code, not Windows system code, so
            // at this level we have to explicitly do it.
            UnSubscribeFromPrinterListChanged();
            try
            {
                PrinterServicesWrapper.FreshenDiscoveredDevices(PrintersDiscovery.Constants.DIRECT_PRINT_SYSTEM_NAME, PrintersDiscovery.Constants.DIRECT_PRINT_PROVIDER_MANUAL);
            }
            finally
            {
                // In a finally block so that the subscription is restored even when freshening
                // throws.
                SubscribeToPrinterListChanged();
            }

            var installedPrinters = this.PrinterServicesWrapper.InstalledPrinters.GetDiscoveredPrinterNamesWithContext(null); //all network installed printers
            var printerWithContexts = installedPrinters?.FirstOrDefault(n =>
            {
                var networdPrinterDiscoveryInfo = n as INetworkPrinterDiscoveryInfo;
                if (networdPrinterDiscoveryInfo == null)
                   return false;

                return string.Equals(networdPrinterDiscoveryInfo.UserDefinedPrinterName, userPrinterName, StringComparison.OrdinalIgnoreCase) &&
                       string.Equals(networdPrinterDiscoveryInfo.HostName, ipAddress, StringComparison.OrdinalIgnoreCase);
            });

            if (printerWithContexts == null)
            {
                logger.Warn($"Could not find discovery context for manual printer '{userPrinterName}'.");
                throw new InvalidOperationException($"Could not find the newly added printer '{userPrinterName}'.");
            }

            var networkPrinterDiscoveryInfo = printerWithContexts as INetworkPrinterDiscoveryInfo;
            var driverName = networkPrinterDiscoveryInfo?.DriverName;
            var imageData = PrinterServicesWrapper.GetPrinterImage(driverName);
            var isUpgradableNetworkPrinter = IsUpgradableNetworkPrinter(driverName);
            // The bidi step is off here, so only a ping decides online status. No dialog is shown,
            // but an analytics event is still recorded.
            var printerOnline = IsNetworkPrinterConnected(printerWithContexts.PrinterName, ipAddress, false, 1000, false);

            var printerInfoModel = new PrinterInfoModel(printerWithContexts.PrinterName, driverName,
                userPrinterName, ipAddress, imageData, true, "",
                true, isUpgradableNetworkPrinter, null, printerOnline, false);

            // A default state, which the firmware branch below may replace.
            printerInfoModel.SetUpdateFwUiToolState(UiToolState.Initial_UpdateNotAvailable);
            // Inserted at index 0 without sorting; the next rebuild restores the usual ordering.
            PrinterInfoCollection.Insert(0, printerInfoModel);
            PrinterInfoModel = printerInfoModel;

            if (printerOnline && isUpgradableNetworkPrinter)
            {
                // Gets the printer firmware information directly from the printer.
                var printerFirmwareInfo = this.UpdatePrinter.GetUpgradeInfoFromPrinterName(printerInfoModel);
                if (printerFirmwareInfo != null)
                {
                    printerInfoModel.SetPrinterUpgradeInfo(printerFirmwareInfo);
                    ConfigureUiForPrinterUpdateProcess(printerInfoModel);
                }
                else
                {
                    printerInfoModel.SetUpdateFwUiToolState(UiToolState.Initial_UpdateNotAvailable);
                }
            } 
            else
            {
                printerInfoModel.SetUpdateFwUiToolState(UiToolState.Initial_UpdateNotAvailable);
            }

            logger.Info($"Successfully added printer '{userPrinterName}'.");
            // The system printer name is returned, not the user's display name; AddNetworkPrinter
            // uses it for the follow-up connection test.
            return printerWithContexts.PrinterName;
        }
    }
}
