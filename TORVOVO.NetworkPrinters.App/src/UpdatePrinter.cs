/*
 * Runs the firmware or label-library update for one installed printer. It reads the printer's
 * current versions, merges them into the shared PrinterVersionSettings cache, compares them with
 * the App Store list, and shows the update dialog. Depending on the user's choice, it downloads a
 * package, sends a local or downloaded package to the printer, or does both, and records the
 * outcome in analytics. UpdatePrinterProcess drives the run in this order: GetUpdateDialogResult,
 * an optional time warning, then UpdatePrinterWithFileOnDirPath, which calls
 * GetFileFromDownloadService and/or ProgramFileFromUpdateFilePath. These steps share state through
 * IsFirmwareUpdate, UpdateFilePath, UpdateProcessResult and LoadingSplashScreenHelper, which the
 * dialog step sets and the later steps read and overwrite.
 */
using AppStoreServiceDtos;
using Ionic.Zip;
using log4net;
using TORVOVO.Common;
using TORVOVO.Common.Components;
using TORVOVO.Common.Components.Helpers;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.Services;
using TORVOVO.Licensing.Presentation;
using TORVOVO.NetworkPrinters.App.Properties;
using TORVOVO.Presentation;
using TORVOVO.Presentation.Controls.ProgressBar_Control;
using TORVOVO.Presentation.Helpers;
using TORVOVO.Shell;
using PrintEngine.Common.Framework;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.Printing;
using PrintEngine.PrinterServices;
using PrintEngine.PrinterServices.PICL;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.Xml;
using System.Web.Script.Serialization;

namespace TORVOVO.NetworkPrinters.App
{
    using Common = PrintEngine.Printing.Common;

    /// <summary>
    /// Keeps per-run state in private properties that each UpdatePrinterProcess call overwrites, so
    /// one instance handles one update run at a time; the probe methods (DoesPrinterSupport...,
    /// AreUpgradesUpToDate, Refresh...) can also be called on their own by other screens.
    /// </summary>
    public class UpdatePrinter
    {
        /// <summary>
        /// Passed as the calling application's name when supply info is requested from
        /// bidirectional printers in GetPrinterFirmwareVersions.
        /// </summary>
        private const string NetworkPrintersAppName = "NetworkPrinters";

        // user directory path
        private const string UpdateDirectoryPath = @"c:\\temp\SyranexPrinterUpgrade";

        // firmware upgrade instance
        private bool IsFirmwareUpdate { get; set; }

        // user chooses to either update firmware or label library
        private string UpdateFilePath { get; set; }
        /// <summary>
        /// The user's choice from the update dialog; any value whose name contains "Abort" ends the
        /// run, and the analytics helpers overwrite it with UseSaved.../BrowseSaved... values to
        /// record the outcome.
        /// </summary>
        private UpdateProcessResult UpdateProcessResult { get; set; }

        // other accessors convenience methods
        private bool IsDownloadAndSave => UpdateProcessResult == UpdateProcessResult.DownloadAndSave || UpdateProcessResult == UpdateProcessResult.DownloadAndSaveVariant;

        /// <summary>
        /// Loaded in the constructor so the forced-prompt flag read in UpdatePrinterProcess
        /// reflects stored settings.
        /// </summary>
        private UserSettingsManager UserSettingsManager { get; }

        private PrinterServicesWrapper PrinterServicesWrapper { get; }

        private IUserInteractionService UserInteraction { get; }

        private IAnalyticsService AnalyticsService { get; }

        /// <summary>
        /// Created lazily before a spinner is shown and set back to null by HideLoadingOverlay, so
        /// each later show builds a fresh helper.
        /// </summary>
        private SplashScreenHelper LoadingSplashScreenHelper { get; set; }

        /// <summary>
        /// Invoked after a package has been sent so the caller can rescan its printer list.
        /// </summary>
        public delegate void RefreshPrintersDelegate();

        /// <summary>
        /// Fails fast with NullReferenceException when the wrapper or a located service is missing,
        /// so later methods can use these properties without null checks.
        /// </summary>
        public UpdatePrinter(PrinterServicesWrapper printerServicesWrapper)
        {
            PrinterServicesWrapper = printerServicesWrapper ?? throw new NullReferenceException(
                "While updating printer (fw or y/b), the printer services interface object cannot be equal to null");
            UserInteraction = BWServiceLocator.Current.GetUserInteractionService() ?? throw new NullReferenceException(
                "While updating printer (fw or y/b), the user settings interface object cannot be equal to null");
            AnalyticsService = BWServiceLocator.Current.GetAnalyticsService() ?? throw new NullReferenceException(
                "While updating printer (fw or y/b), the analytics interface object cannot be equal to null");
            UserSettingsManager = new UserSettingsManager(NetworkPrintersApp.Current) ?? throw new NullReferenceException(
                "While updating printer (fw or y/b), the user settings interface object cannot be equal to null");
            // Reading storage here means the forced-prompt flag tested in UpdatePrinterProcess
            // holds the persisted value, not a default.
            UserSettingsManager?.LoadFromStorage();
        }

        /// <summary>
        /// Does the Printer Support only Y/B Upgrade / Label updates
        /// </summary>
        /// <param name="printerInfoModel">Printer Info Model </param>

        public bool DoesPrinterSupportOnlyYBUpgrade(PrinterInfoModel printerInfoModel, out bool connectionError)
        {
            // Stays false unless the refresh below throws; a null refresh result yields false
            // without reporting a connection error.
            connectionError = false;
            var result = false;

            try
            {
                // The refresh reads the live printer and also updates the cached settings entry as
                // a side effect; it catches its own exceptions and returns null, so a failed read
                // returns false here.
                var printerFirmwareInfo = RefreshPrinterFirmwareInfoFromPrinterName(printerInfoModel);

                if (printerFirmwareInfo != null)
                    return printerFirmwareInfo.CanUpdateOnlyLabelLibrary;
            }
            catch
            {
                connectionError = true;
                // On an exception the printer's update tool is reset to the not-available state so
                // the UI does not stay in a busy or offered state.
                printerInfoModel.SetUpdateFwUiToolState(UiToolState.Initial_UpdateNotAvailable);
            }

            return result;
        }

        /// <summary>
        /// Does the Printer Support only Firmware Upgrades
        /// </summary>
        /// <param name="printerInfoModel">Printer Info Model </param>
        public bool DoesPrinterSupportOnlyFirmwareUpgrade(PrinterInfoModel printerInfoModel, out bool connectionError)
        {
            // Same contract as DoesPrinterSupportOnlyYBUpgrade, but it reports the firmware-only
            // flag from the refreshed info.
            connectionError = false;
            var result = false;

            try
            {
                // Each call performs a full printer read and cache merge, so
                // GetUpdateDialogResult, which calls several probes in a row, talks to the printer
                // several times.
                var printerFirmwareInfo = RefreshPrinterFirmwareInfoFromPrinterName(printerInfoModel);
                if (printerFirmwareInfo != null)
                    return printerFirmwareInfo.CanUpdateOnlyFirmware;
            }
            catch
            {
                connectionError = true;
                printerInfoModel.SetUpdateFwUiToolState(UiToolState.Initial_UpdateNotAvailable);
            }

            return result;
        }

        /// <summary>
        /// Only printers matched by the driver check need the RFID capability to choose their App
        /// Store package, because the alias is built from a context that includes
        /// encodeRfidDataSupported; they are resolvable only when fresh info exists and that flag
        /// is known. All other printers, and a null model, return true.
        /// </summary>
        public bool IsTargetFirmwareResolvable(PrinterInfoModel printerInfoModel, out bool connectionError)
        {
            connectionError = false;

            // The type pattern binds driverName only when the model and its DriverName are
            // non-null, so a null model skips the check and counts as resolvable.
            if (printerInfoModel?.DriverName is string driverName && Common.IsBradyi7500Printer(driverName))
            {
                // connectionError comes from TryGetPrinterFirmwareInfo and is true when the
                // refresh returned null; a non-null result with an unknown RFID flag returns false
                // with connectionError left false.
                return TryGetPrinterFirmwareInfo(printerInfoModel, out PrinterFirmwareInfo printerFirmwareInfo, out connectionError) &&
                       printerFirmwareInfo.EncodeRfidDataSupported.HasValue;
            }

            return true;
        }

        #region Public Methods

        public PrinterFirmwareInfo GetUpgradeInfoFromPrinterName(PrinterInfoModel printerInfoModel)
        {
            // ensure instance is inited
            var printerVersionSettings = BWServiceLocator.Current.GetInstance<PrinterVersionSettings>();
            // Returns null without touching the printer when the settings service cannot be
            // resolved; otherwise the refresh both reads and caches.
            if (printerVersionSettings is not null)
            {
                return RefreshPrinterFirmwareInfoFromPrinterName(printerInfoModel);
            }

            return null;
        }

        /// <summary>
        /// Returns only entries of the requested update type; if the App Store fetch fails, the
        /// error is logged and an empty sequence is returned.
        /// </summary>
        public IEnumerable<PrinterUpgradeInfoDto> EnumeratePrinterInfosFromAppStore(UpdateType updateType)
        {
            var appStoreManager = new AppStoreManager();
            try
            {
                // The Where filter is deferred LINQ, so it runs when the caller enumerates; the
                // catch covers only what GetPrinterUpgradeInfosFromAppStore throws while building
                // the source.
                return appStoreManager.GetPrinterUpgradeInfosFromAppStore().Where(i => i.UpdateTypeValue == updateType);
            }
            catch (Exception e)
            {
                var errorMessage = $"cannot get printer information from App Store using DTO, exception: {e.Message}";
                BWServiceLocator.Current.GetLogger<MWNetworkPrintersApp>().Error(errorMessage);
            }

            return Enumerable.Empty<PrinterUpgradeInfoDto>();
        }

        public bool IsPrinterOnline(IUpgradablePrinter upgradablePrinter)
        {
            // Only the NormalOtherMedia status counts as online; a null printer or null
            // PrinterInfo compares unequal and gives false.
            if (upgradablePrinter?.PrinterInfo?.Status == PrintEngine.PrinterServices.PrinterStatus.NormalOtherMedia)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the printer's parsed version is at least the newest App Store
        /// version for its alias; every other outcome, including missing data, returns false, and
        /// GetUpdateDialogResult negates it to mean "update available". connectionFailure is set
        /// only when an exception escapes the checks.
        /// </summary>
        public bool AreUpgradesUpToDate(PrinterInfoModel printerInfoModel,
                                               UpdateType updateType,
                                               IEnumerable<PrinterUpgradeInfoDto> printerUpgradeInfoDtos,
                                               out bool connectionFailure)
        {
            connectionFailure = false;
            try
            {
                var printerVersionSettings = BWServiceLocator.Current.GetInstance<PrinterVersionSettings>();

                // With no settings service or an empty cache, false is returned at once, so the
                // caller treats an update as available.
                if (printerVersionSettings is null || printerVersionSettings.GetPrinterQuantity() == 0)
                    return false;

                // May return null when the printer cannot be read; the dereferences below then
                // throw, and the catch reports it as a connection failure.
                var printerFirmwareInfo = RefreshPrinterFirmwareInfoFromPrinterName(printerInfoModel);
                // The list passed in may be unfiltered; GetUpdateDataTransferObject filters by
                // alias and type and takes the highest version.
                var updateDto = GetUpdateDataTransferObject(printerUpgradeInfoDtos, printerInfoModel, updateType);

                if (updateDto is null)
                    return false;

                // Throws on a malformed App Store version string, which lands in the catch and
                // reports a connection failure.
                var candidateVersion = new System.Version(updateDto.Version);
                var printerFirmwareVersion = new System.Version("0.0");
                // -1 marks "no integer label-library version"; printerB (0.0) is the floor a
                // dotted version must exceed to count as real, because an offline read reports
                // "0.0".
                var printerY = -1;
                var printerB = new System.Version("0.0");
                var printerCanUpdate = false;

                if (updateType == UpdateType.Firmware)
                {
                    // Version.TryParse sets the out value to null on failure, which is why the
                    // comparison below checks printerFirmwareVersion for null.
                    printerCanUpdate = System.Version.TryParse(printerFirmwareInfo.FirmwareVersionNumber, out printerFirmwareVersion);
                }
                else if (updateType == UpdateType.LabelLibrary)
                {
                    // A dotted label-library version is compared like firmware; the integer
                    // fallback below covers printers that report a bare number, which
                    // Version.TryParse rejects because it needs at least two parts.
                    printerCanUpdate = System.Version.TryParse(printerFirmwareInfo.LabelLibraryVersionNumber, out printerFirmwareVersion);

                    if (!printerCanUpdate && Common.IsSyranexM611Printer(printerFirmwareInfo.DriverName) ||
                        Common.IsSyranexS3700Printer(printerFirmwareInfo.DriverName) ||
                        Common.IsBradyi7500Printer(printerFirmwareInfo.DriverName) ||
                        Common.IsBradyi3311Printer(printerFirmwareInfo.DriverName) ||
                        Common.IsBradyi4311Printer(printerFirmwareInfo.DriverName) ||
                        Common.IsBradyi5311Printer(printerFirmwareInfo.DriverName) ||
                        Common.IsSyranexM811JPrinter(printerFirmwareInfo.DriverName) ||
                        Common.IsSyranexJ7300Printer(printerFirmwareInfo.DriverName))
                    {
                        // Example: the printer reports "5", so printerY = 5; an App Store version
                        // "1.5" has Minor 5 <= 5 and counts as up to date, while "1.6" (Minor 6)
                        // means an update is available.
                        printerCanUpdate = int.TryParse(printerFirmwareInfo.LabelLibraryVersionNumber, out printerY);
                    }
                }

                // ensure version number was successfully parsed
                if (System.Version.TryParse(updateDto.Version, out candidateVersion) && printerCanUpdate &&
                                                ((printerFirmwareVersion != null && printerFirmwareVersion > printerB && candidateVersion <= printerFirmwareVersion) ||
                                                (printerY > -1 && candidateVersion.Minor <= printerY)))
                {

                    return true;
                }
            }
            catch (Exception)
            {
                connectionFailure = true;
            }

            return false;
        }

        /// <summary>
        /// Only printers matched by the first two driver checks have a minimum version, read from
        /// the MinimumVersionCanUpload element of PrinterData.xml; others always return true. A
        /// missing element, or a version that cannot be parsed (logged as a warning), returns
        /// false.
        /// </summary>
        public bool IsFirmwareAtMinimumVersionToUpdate(string printerName, string currentFirmwareVersion)
        {
            if (Common.IsSyranexM611Printer(printerName) || Common.IsSyranexJ7300Printer(printerName))
            {
                var minimumFirmwareVersionString = GetPrinterDataXmlAttributeValueFromAttributeName(printerName, "MinimumVersionCanUpload");
                if (minimumFirmwareVersionString != null)
                {
                    try
                    {
                        return (IsCandidateFirmwareVersionGreater(currentFirmwareVersion, minimumFirmwareVersionString) ||
                                 string.Equals(currentFirmwareVersion, "0.0")) || string.IsNullOrEmpty(currentFirmwareVersion);
                    }
                    catch (Exception)
                    {
                        var message = "While testing if printer firmware can be upgraded, a version string could not be parsed, " +
                            $"printer version: {currentFirmwareVersion}, minimum version (user settings): {minimumFirmwareVersionString}, " +
                            $"printer name: {printerName}. Validate that printer firmware and the minimum version that is upgradable (user settings) are correctly formatted (i.e. x.y.z)";
                        BWServiceLocator.Current.GetLogger<MWNetworkPrintersApp>().Warn(message);
                    }
                }
            }
            else
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Finds the installed printer by name and reads its live versions, then merges them into
        /// the settings cache. When the cache returns nothing, it builds an uncached object from
        /// the live values; a null model, a printer that is not IUpgradablePrinter, or any
        /// exception returns null.
        /// </summary>
        public PrinterFirmwareInfo RefreshPrinterFirmwareInfoFromPrinterName(PrinterInfoModel printerInfoModel)
        {
            var printerFirmwareInfo = new PrinterFirmwareInfo();

            try
            {
                if (printerInfoModel == null)
                {
                    return null;
                }

                var printer = PrinterServicesWrapper.GetPrinterByName(printerInfoModel.PrinterName);

                // Only printers that implement IUpgradablePrinter can report versions, so other
                // printer types return null and callers treat them as unreadable.
                if (!(printer is IUpgradablePrinter upgradablePrinter))
                {
                    return null;
                }

                // Receives the serial-number out value from GetPrinterFirmwareVersions and is
                // passed on wherever a serial number is expected.
                string printerHostName = null;
                string firmwareVersion = null;
                string newestFirmware = null;
                bool canUpdateOnlyFirmware = false;
                bool canUpdateOnlyLabelLibrary = false;
                int printerDpi = 0;
                bool? encodeRfidDataSupported = null;
                // Besides filling the outs, this can set printerInfoModel.IsOnline to false when a
                // supposedly online printer reports firmware "0.0".
                GetPrinterFirmwareVersions(printerInfoModel, upgradablePrinter, out firmwareVersion, out newestFirmware,
                                                    out canUpdateOnlyLabelLibrary, out canUpdateOnlyFirmware,
                                                    out printerDpi, out printerHostName, out encodeRfidDataSupported);

                // Returns null when the settings service is missing or when there is neither a
                // serial number nor a cached entry, as happens for an offline printer seen for the
                // first time.
                printerFirmwareInfo = CachePrinterUpdateVersionInfo(printer, printerInfoModel.PrinterName, firmwareVersion, newestFirmware,
                                                                    canUpdateOnlyLabelLibrary, canUpdateOnlyFirmware, printerHostName,
                                                                    printerDpi, encodeRfidDataSupported);

                if (printerFirmwareInfo is null)
                {
                    // A lookup failure here throws into the catch below, so the whole refresh
                    // returns null rather than a partial object.
                    var fp = GetPrinterDataXmlAttributeValueFromAttributeName(printer.PrinterInfo.DriverName, "MinimumVersionCanUpload");
                    // This object is not stored in settings; the dashes fill the same positions
                    // the cache constructor fills with dashes, and the final app-store alias
                    // argument is null instead of a computed alias.
                    printerFirmwareInfo = new PrinterFirmwareInfo(printerHostName, firmwareVersion,
                                                                  "—", fp, newestFirmware, "—",
                                                                  printer.Name, printer.PrinterInfo.DriverName,
                                                                  canUpdateOnlyLabelLibrary, canUpdateOnlyFirmware,
                                                                  printerDpi, encodeRfidDataSupported, null);
                }
            }
            catch
            {
                return null;
            }

            return printerFirmwareInfo;
        }

        /// <summary>
        /// Wraps the refresh so a null result becomes false plus connectionError = true;
        /// IsTargetFirmwareResolvable is its only caller here.
        /// </summary>
        private bool TryGetPrinterFirmwareInfo(PrinterInfoModel printerInfoModel, out PrinterFirmwareInfo info, out bool connectionError)
        {
            connectionError = false;

            info = RefreshPrinterFirmwareInfoFromPrinterName(printerInfoModel);

            if (info == null)
            {
                connectionError = true;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Entry point for a user-started update: it validates the model, clears the forced-prompt
        /// flag, shows the update dialog, asks for confirmation of the long operation, and starts
        /// the chosen action. Because UpdatePrinterWithFileOnDirPath is async void, control returns
        /// here at its first await, so the Abort check at the end sees only the state set before
        /// that point; the download and programming steps record their own analytics.
        /// </summary>
        public void UpdatePrinterProcess(PrinterInfoModel printerInfoModel, RefreshPrintersDelegate refreshPrintersDelegate = null)
        {
            if (printerInfoModel == null)
            {
                throw new NullReferenceException(
                    "While updating printer (fw or y/b), the printer info model interface object cannot be equal to null");
            }

            // reset bmp61 user setting
            if (Common.IsSyranexBMP61Printer(printerInfoModel.DriverName) && UserSettingsManager.ForceShowUpdateForBMP61)
            {
                UserSettingsManager.ForceShowUpdateForBMP61 = false;
                UserSettingsManager.SaveToStorage();
            }

            var updateDialogProcessStartedResult = UpdateProcessResult.None;

            // Blocks while the modal dialog is open; it also sets IsFirmwareUpdate and
            // UpdateFilePath from the dialog, which the code below depends on.
            UpdateProcessResult = GetUpdateDialogResult(printerInfoModel, out updateDialogProcessStartedResult);

            // Abort detection relies on enum member names (AbortUpdateDialog,
            // AbortUpdateWarningMessageDialog and any other name containing "Abort"), so renaming
            // enum members changes this flow.
            if (!UpdateProcessResult.ToString().Contains("Abort"))
            {
                var proceedWithWarning = true;

                // show warning message 
                if (!IsDownloadAndSave)
                {
                    if (IsFirmwareUpdate)
                    {
                        // A null dialog result, such as a dialog closed without a choice, is
                        // treated as a decline by the ?? false.
                        proceedWithWarning = UserInteraction.ShowWarningWithResult(Resources.TimeWarning_FirmwareUpgradeWarningMessage,
                                                                                   Resources.TimeWarning_FirmwareUpgradeTitle) ?? false;
                    }
                    else
                    {
                        proceedWithWarning = UserInteraction.ShowWarningWithResult(Resources.TimeWarning_LabelLibraryUpgradeWarningMessage,
                                                                                   Resources.TimeWarning_LabelLibraryUpgradeTitle) ?? false;
                    }
                }

                if (proceedWithWarning)
                {
                    UpdatePrinterWithFileOnDirPath(printerInfoModel, refreshPrintersDelegate);
                }
                else
                {
                    // Marking a decline as an abort makes the check below record analytics for it.
                    UpdateProcessResult = UpdateProcessResult.AbortUpdateWarningMessageDialog;
                }
            }

            if (UpdateProcessResult.ToString().Contains("Abort"))
            {
                // Records the dialog's starting choice together with the abort result; the
                // non-abort paths record through the download and program analytics helpers
                // instead.
                SaveGoogleAnalytics(printerInfoModel, updateDialogProcessStartedResult);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Sends two analytics events inside one super-event scope: one with the printer, current
        /// version and file path, and one with the starting choice, the final UpdateProcessResult
        /// and the retry flag. It branches on IsFirmwareUpdate and runs synchronously through the
        /// current thread's dispatcher.
        /// </summary>
        private void SaveGoogleAnalytics(PrinterInfoModel printerInfoModel, UpdateProcessResult updateDialogProcessStartedResult, bool retry = false)
        {
            Dispatcher.CurrentDispatcher.Invoke(() =>
            {
                if (IsFirmwareUpdate)
                {
                    using (AnalyticsService.StartSuperEvent("Printer Firmware Update"))
                    {
                        var fwLabelTrackingString = $"Printer: {printerInfoModel.DriverName}, Current FW Version: {printerInfoModel.FwInfoText}, Upgrade File Path: {UpdateFilePath}";

                        AnalyticsService.TrackEvent("Firmware updated for printer", fwLabelTrackingString);
                       
                        fwLabelTrackingString = $"Update process started: {updateDialogProcessStartedResult}, Update process result: {UpdateProcessResult}, Upgrade retry attempted: {retry}";

                        AnalyticsService.TrackEvent("Firmware Update Mode", fwLabelTrackingString);
                    }
                }
                else
                {
                    using (AnalyticsService.StartSuperEvent("Label Library Update"))
                    {
                        var fwLabelTrackingString = $"Printer: {printerInfoModel.DriverName}, Current YB Version: {printerInfoModel.YbInfoText}, Upgrade File Path: {UpdateFilePath}";

                        AnalyticsService.TrackEvent("Label Library updated for printer", fwLabelTrackingString);

                        fwLabelTrackingString = $"Update process started: {updateDialogProcessStartedResult}, Update process result: {UpdateProcessResult}, Upgrade retry attempted: {retry}";

                        AnalyticsService.TrackEvent("Label Library Update Mode", fwLabelTrackingString);
                    }
                }
            });
        }

        /// <summary>
        /// Merges a live version read into the cached PrinterFirmwareInfo stored under the
        /// printer's name and always saves settings before returning. A missing entry, or a
        /// different serial number under the same name, creates a fresh entry. Otherwise fields are
        /// updated one at a time, and the change is copied to duplicate records only when something
        /// changed. Returns null when the settings service is missing or when there is neither a
        /// serial nor an entry.
        /// </summary>
        private PrinterFirmwareInfo CachePrinterUpdateVersionInfo(IPrinter printer,
                                                                  string printerName,
                                                                  string firmwareVersion,
                                                                  string labelLibraryVersion,
                                                                  bool canUpdateYBOnly,
                                                                  bool canUpdateFirmwareOnly,
                                                                  string serialNumber,
                                                                  int printerDpi,
                                                                  bool? encodeRfidDataSupported)
        {
            // ensure instance is inited
            var printerVersionSettings = BWServiceLocator.Current.GetInstance<PrinterVersionSettings>();
            if (printerVersionSettings is null)
            {
                return null;
            }

            PrinterFirmwareInfo printerFirmwareInfo = null;

            try
            {
                // A lookup that throws is treated the same as no cached entry.
                printerFirmwareInfo = printerVersionSettings.GetPrinterFirmwareInfoByPrinterName(printerName);
            }
            catch
            {
                printerFirmwareInfo = null;
            }

            // With no serial (an offline or non-bidirectional read) and nothing cached, there is
            // no identity to key a new entry, so nothing is created.
            if (serialNumber is null && printerFirmwareInfo is null)
            {
                return null;
            }

            var driverName = printer.PrinterInfo.DriverName;
            // A missing element becomes "" so the later comparison with the cached minimum is
            // stable rather than flipping between null and "".
            var fwMinUploadVerNumb = GetPrinterDataXmlAttributeValueFromAttributeName(driverName,
                                                                                      "MinimumVersionCanUpload") ?? "";
            var context = new PrinterAppStoreContext(driverName, printerDpi, encodeRfidDataSupported);
            // The alias is always computed for the firmware update type, whatever type the caller
            // is checking.
            var appStoreAlias = PrinterAppStoreMapper.GetAppStoreAlias(context, UpdateType.Firmware);
            // HasValue treats null, "", "0" and "0.0" as no serial, so only a real serial that
            // differs from the cached one forces a new entry.
            var history = printerFirmwareInfo != null && HasValue(serialNumber) &&
                           !String.Equals(printerFirmwareInfo.SerialNumber, serialNumber);

            // create new cache column for this printer
            if (printerFirmwareInfo is null || history)
            {
                // create a new object to store info for this printer
                printerFirmwareInfo = new PrinterFirmwareInfo(serialNumber, firmwareVersion, "—",
                                                              fwMinUploadVerNumb,
                                                              labelLibraryVersion, "—", printer.Name,
                                                              driverName,
                                                              canUpdateYBOnly, canUpdateFirmwareOnly, printerDpi, encodeRfidDataSupported,
                                                              appStoreAlias);
                // save that info to user settings instance
                printerVersionSettings.SetValue(printer.Name, printerFirmwareInfo);
            }
            // update existing cache column for this printer
            else
            {
                // make a note if anything changes
                var settingsChangeNotAlreadySaveToStorage = false;

                // get current date from DateTime Class
                var todaysDate = DateTime.Now.ToString("MM/dd/yyyy");

                // capture changes to Serial Number
                if (!HasValue(printerFirmwareInfo.SerialNumber) && HasValue(serialNumber))
                {
                    printerFirmwareInfo.SerialNumber = serialNumber;
                    settingsChangeNotAlreadySaveToStorage = true;
                }

                // capture changes to Driver Name
                if (printerFirmwareInfo.DriverName != driverName)
                {
                    printerFirmwareInfo.DriverName = driverName;
                    settingsChangeNotAlreadySaveToStorage = true;
                }

                // capture changes to Firmware version
                if (printerFirmwareInfo.FirmwareVersionNumber != firmwareVersion)
                {
                    // get the old Firmware version before update
                    var fwVersionBeforeUpdate = printerFirmwareInfo.FirmwareVersionNumber;

                    // Example: cached "1.2" and new "1.3" stamp today's date; cached "0.0" and new
                    // "1.3" store the version without a date. An offline read ("0.0") replaces the
                    // cached version with "0.0" and no date.
                    var isFirmwareUpgrade = firmwareVersion != "0.0" && fwVersionBeforeUpdate != "0.0";
                    if (isFirmwareUpgrade)
                    {
                        printerFirmwareInfo.FirmwareUpgradeDate = todaysDate;
                    }

                    // cache the firmware version after update
                    printerFirmwareInfo.FirmwareVersionNumber = firmwareVersion;


                    settingsChangeNotAlreadySaveToStorage = true;
                }

                // Keeps the cached minimum in step with PrinterData.xml, which can change between
                // runs.
                if (printerFirmwareInfo.FirmwareVersionNumberMinimumCanUpgrade != fwMinUploadVerNumb)
                {
                    printerFirmwareInfo.FirmwareVersionNumberMinimumCanUpgrade = fwMinUploadVerNumb;
                    settingsChangeNotAlreadySaveToStorage = true;
                }

                // capture changes to Can Update Only Firmware (True/False)
                if (printerFirmwareInfo.CanUpdateOnlyFirmware != canUpdateFirmwareOnly)
                {
                    printerFirmwareInfo.CanUpdateOnlyFirmware = canUpdateFirmwareOnly;
                    settingsChangeNotAlreadySaveToStorage = true;
                }

                // capture changes to Label Library Version
                if (printerFirmwareInfo.LabelLibraryVersionNumber != labelLibraryVersion)
                {
                    // get the old Label Library version before update
                    var lblLibVersionBeforeUpdate = printerFirmwareInfo.LabelLibraryVersionNumber;

                    // Same rule as for firmware: a date is stamped only when neither the old nor
                    // the new value is the "0.0" sentinel.
                    var isLabelLibraryUpgrade = labelLibraryVersion != "0.0" && lblLibVersionBeforeUpdate != "0.0";
                    if (isLabelLibraryUpgrade)
                    {
                        printerFirmwareInfo.LabelLibraryUpgradeDate = todaysDate;
                    }

                    // cache the label library version after update
                    printerFirmwareInfo.LabelLibraryVersionNumber = labelLibraryVersion;

                    settingsChangeNotAlreadySaveToStorage = true;
                }

                // capture changes to Can Update Only Label Library (True/False)
                if (printerFirmwareInfo.CanUpdateOnlyLabelLibrary != canUpdateYBOnly && !string.IsNullOrEmpty(serialNumber))
                {
                    printerFirmwareInfo.CanUpdateOnlyLabelLibrary = canUpdateYBOnly;
                    settingsChangeNotAlreadySaveToStorage = true;
                }

                // capture changes to printer dpi
                if (printerFirmwareInfo.PrinterDpi != printerDpi)
                {
                    // A DPI of 0 comes from offline reads and would erase a known value, so it is
                    // ignored.
                    if (printerDpi != 0)
                    {
                        printerFirmwareInfo.PrinterDpi = printerDpi;
                        settingsChangeNotAlreadySaveToStorage = true;
                    }
                }

                // capture changes to RFID encoding support
                if (printerFirmwareInfo.EncodeRfidDataSupported != encodeRfidDataSupported)
                {
                    // A null RFID flag means "not reported", so a cached true or false is kept.
                    if (encodeRfidDataSupported.HasValue)
                    {
                        printerFirmwareInfo.EncodeRfidDataSupported = encodeRfidDataSupported;
                        settingsChangeNotAlreadySaveToStorage = true;
                    }
                }

                // capture changes to app store alias
                if (printerFirmwareInfo.AppStoreAlias != appStoreAlias)
                {
                    printerFirmwareInfo.AppStoreAlias = appStoreAlias;
                    settingsChangeNotAlreadySaveToStorage = true;
                }

                // Stored on every merge; UpdateDuplicatePrinterFirmwareInfo below is called only
                // when a field changed.
                printerVersionSettings.SetValue(printer.Name, printerFirmwareInfo);

                // only update other records of the same printer and firmware info if something changed above
                if (settingsChangeNotAlreadySaveToStorage)
                {
                    printerVersionSettings.UpdateDuplicatePrinterFirmwareInfo(printer.Name, printerFirmwareInfo);
                }
            }

            // Persists on every path that reaches here, including newly created entries.
            printerVersionSettings.SaveToStorage();

            return printerFirmwareInfo;
        }

        /// <summary>
        /// Extracts one zip entry into memory and returns its MD5 as lowercase hex. A missing entry
        /// throws FileNotFoundException, which GetUpgradeInfoFromPiclLiteUpgradePackage wraps.
        /// </summary>
        private string CalculateFileMD5Hash(ZipFile zipFile, string fileName)
        {
            if (!zipFile.ContainsEntry(fileName))
            {
                throw new FileNotFoundException($"While calculating MD5 file hash from firmware upgrade package zip file entry not found: {fileName}");
            }

            var zipFileEntry = zipFile.Entries.FirstOrDefault(e => e.FileName == fileName) ??
                        throw new NullReferenceException($"While calculating MD5 file hash from firmware upgrade package {fileName} file object cannot be equal to null");

            byte[] hash = null;

            using (Stream zipEntryStream = new MemoryStream())
            {
                zipFileEntry.Extract(zipEntryStream);

                // Extract leaves the stream at its end; without the rewind the hash would be
                // computed over zero bytes.
                zipEntryStream.Position = 0;

                hash = MD5HashHelper.ComputeHash(zipEntryStream);
            }

            return hash != null ? ConvertHashToString(hash) : null;
        }

        /// <summary>
        /// Validates the package at UpdateFilePath: it must yield a version and matching hashes,
        /// otherwise it throws into ProgramFileFromUpdateFilePath's retry handling. It then allows
        /// the upgrade when the candidate is at least the current version. A downgrade is allowed
        /// only when PrinterData.xml has IsFirmwareDowngradeAllowed set to true, and that element
        /// is reset to false so the allowance is used once.
        /// </summary>
        private bool CanUpgradePiclLiteFirmware(IUpgradablePrinter upgradablePrinter)
        {
            GetUpgradeInfoFromPiclLiteUpgradePackage(UpdateFilePath, out string candidateVersion, out string[] fileHashes, out string[] calculatedHashes);

            if (candidateVersion is null)
            {
                throw new Exception($"While getting candidate firmware version from upgrade package: {UpdateFilePath}, null was returned for version (unexpected, validate upgrade package)");
            }

            if (!CompareMD5Hashes(fileHashes, calculatedHashes))
            {
                throw new Exception($"While comparing MD5 hash upgrade package value with calculated file value the values are not equal (unexpected, validate upgrade package)");
            }

            try
            {
                // Uses >=, so reinstalling the same version is allowed; example candidate "1.2.0"
                // against current "1.2" is true because a missing build part counts as -1.
                if (IsCandidateFirmwareVersionGreater(candidateVersion, upgradablePrinter.FirmwareVersion))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                var message = "While testing if printer firmware can be upgraded (candidate version is not older than current printer version), " +
                              $"a version string could not be parsed, printer version: {upgradablePrinter.FirmwareVersion}, " +
                              $"candidate version (from JSON firmware upgrade file): {candidateVersion}, printer name: {upgradablePrinter.PrinterInfo.Name}. " +
                              $"Validate that printer firmware version and the candidate version are correctly formatted (i.e. x.y.z)";
                throw new Exception(message);
            }

            var currentDowngradeSetting = GetPrinterDataXmlAttributeValueFromAttributeName(upgradablePrinter.PrinterInfo.Name,
                                                                                            "IsFirmwareDowngradeAllowed");

            // Anything other than a parseable true/false (case-insensitive) is treated as "not
            // allowed".
            if (bool.TryParse(currentDowngradeSetting, out bool isAllowedToDowngrade))
            {
                if (isAllowedToDowngrade)
                {
                    SetPrinterDataXmlAttributeValueFromAttributeName(upgradablePrinter.PrinterInfo.Name,
                                                                     "IsFirmwareDowngradeAllowed", "false");
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Compares expected and calculated hashes by index, so both arrays must list components in
        /// the same order, as GetUpgradeInfoFromPiclLiteUpgradePackage builds them. A null expected
        /// hash is skipped; string.Equals is ordinal and case-sensitive, so package hashes must be
        /// lowercase hex to match.
        /// </summary>
        private bool CompareMD5Hashes(string[] fileHashes, string[] calculatedHashes)
        {
            for (int i = 0; i < fileHashes.Length; i++)
            {
                if (fileHashes[i] is null)
                {
                    continue;
                }

                if (!fileHashes[i].Equals(calculatedHashes[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Writes two lowercase hex digits per byte; a 16-byte MD5 gives 32 characters, and byte
        /// 0x0A becomes "0a".
        /// </summary>
        private string ConvertHashToString(byte[] hash)
        {
            var builder = new StringBuilder(hash.Length * 2);
            for (int i = 0; i < hash.Length; i++)
            {
                builder.Append(hash[i].ToString("x2"));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Downloads the file at an absolute URI to the given file path and passes any extra
        /// headers. It throws UriFormatException for a non-absolute string and WebException when
        /// the client reports a dropped connection. Every failure is logged and rethrown with its
        /// original stack, so GetFileFromDownloadService's retry loop sees it.
        /// </summary>
        private async System.Threading.Tasks.Task GetDownloadFile(string upgradeUriAsString, string userDownloadDirPath, Dictionary<string, string> headers = null)
        {
            if (!Uri.TryCreate(upgradeUriAsString, UriKind.Absolute, out Uri uri))
            {
                var message = $"URI could not be created from string: {upgradeUriAsString}";
                BWServiceLocator.Current.GetLogger<MWNetworkPrintersApp>().Error(message);
                throw new UriFormatException(message);
            }

            var webClient = new WebClientExtended
            {
                Timeout = 10000
            };
            if (headers != null)
            {
                foreach (var headerParameter in headers)
                {
                    webClient.Headers[headerParameter.Key] = headerParameter.Value;
                }
            }

            // Each call creates its own client and subscribes this handler, which disposes that
            // client when its download ends.
            webClient.DownloadFileCompleted += OnWebClientDownloadFileCompleted;

            try
            {
                await webClient.DownloadFileTaskAsync(uri, userDownloadDirPath);
                // Checked after the await because a dropped connection can end the task without an
                // exception.
                if (webClient.IsConnectionDropped) throw new WebException("Connection Dropped");
            }
            catch (Exception ex)
            {
                var message = $"cannot download file: {userDownloadDirPath}, exception: {ex.Message}";
                BWServiceLocator.Current.GetLogger<MWNetworkPrintersApp>().Error(message);
                throw;
            }
        }

        /// <summary>
        /// Turns a target directory, or a file inside one, into the full path for the downloaded
        /// file. It creates the directory and deletes any existing file of the same name so the
        /// download starts from nothing. Example: directory c:\x and a location whose last segment
        /// is fw.zip give c:\x\fw.zip.
        /// </summary>
        private string GetDownloadFilePath(string upgradeUriAsString, string userDownloadDirPath)
        {
            // use the directory of a previously downloaded file
            if (File.Exists(userDownloadDirPath))
            {
                try
                {
                    // Lets a retry or a second run reuse a path that already holds an earlier
                    // download by saving next to it.
                    userDownloadDirPath = Path.GetDirectoryName(userDownloadDirPath);
                }
                catch (Exception ex)
                {
                    var message = $"cannot delete previous temporary file, exception: {ex.Message}";
                    BWServiceLocator.Current.GetLogger<MWNetworkPrintersApp>().Error(message);
                    throw;
                }
            }

            try
            {
                // create directory for file download
                Directory.CreateDirectory(userDownloadDirPath);
            }
            catch (Exception ex)
            {
                var message = $"cannot create directory, exception: {ex.Message}";
                BWServiceLocator.Current.GetLogger<MWNetworkPrintersApp>().Error(message);
                throw;
            }

            // Path.GetFileName takes the text after the last separator of the location string, so
            // the saved name matches the URL's last segment.
            var tempFilePath = Path.Combine(userDownloadDirPath, Path.GetFileName(upgradeUriAsString));

            if (File.Exists(tempFilePath))
            {
                try
                {
                    File.Delete(tempFilePath);
                }
                catch (Exception ex)
                {
                    var message = $"cannot delete previous temporary file, exception: {ex.Message}";
                    BWServiceLocator.Current.GetLogger<MWNetworkPrintersApp>().Error(message);
                    throw;
                }
            }

            return tempFilePath;
        }

        /// <summary>
        /// Shows a spinner, then loops: it looks up the App Store entry (with an optional alias
        /// override), downloads into the chosen directory and stores the file path in
        /// UpdateFilePath for the programming step. A failure sets the Failed state and asks Cancel
        /// or Retry; Retry repeats the loop and Cancel ends it without throwing.
        /// </summary>
        private async Task GetFileFromDownloadService(PrinterInfoModel printerInfoModel, string aliasOverride = null)
        {
            var fileDownloadFailed = false;

            if (LoadingSplashScreenHelper == null)
            {
                // Created only when absent, because an earlier step may have left a helper in
                // place.
                LoadingSplashScreenHelper = new SplashScreenHelper(ApplicationBase.MainWindowHandleForSingleton);
            }

            var splashScreenMsg = Resources.UpgradeSpinner_FirmwareDownloadInProgress;
            if (!IsFirmwareUpdate)
            {
                splashScreenMsg = Resources.UpgradeSpinner_LabelLibraryDownloadInProgress;
            }

            LoadingSplashScreenHelper.ShowOnUIThread(() => CenteredCircularProgressBar.Create(splashScreenMsg));

            // pause to show loading overlay
            await Task.Delay(500);

            do
            {
                // Reset at the top of each pass so a successful retry ends the loop.
                fileDownloadFailed = false;
                
                try
                {
                    printerInfoModel.SetUpdateFwUiToolState(UiToolState.Downloading);

                    var updateType = IsFirmwareUpdate ? UpdateType.Firmware : UpdateType.LabelLibrary;
                    // A null list makes GetUpdateDataTransferObject fetch from the App Store; if
                    // no entry matches, the Location dereference below throws and the failure
                    // dialog is shown.
                    var printerUpgradeInfoDto = GetUpdateDataTransferObject(null, printerInfoModel, updateType, aliasOverride);
                    var updateDirPath = UpdateFilePath ?? UpdateDirectoryPath;

                    BWServiceLocator.Current.GetLogger<MWNetworkPrintersApp>().Info($"Downloading started, url: {printerUpgradeInfoDto.Location}");
                    var filePath = GetDownloadFilePath(printerUpgradeInfoDto.Location, updateDirPath);

                    await GetDownloadFile(printerUpgradeInfoDto.Location, filePath);
                    BWServiceLocator.Current.GetLogger<MWNetworkPrintersApp>().Info($"Downloading complete, storage location: {filePath}");
                    // From here UpdateFilePath is the downloaded file itself, which
                    // ProgramFileFromUpdateFilePath checks with File.Exists.
                    UpdateFilePath = filePath;

                    HideLoadingOverlay();

                    // Runs synchronously through the current thread's dispatcher; in every success
                    // case the tool state ends at Initial_UpdateNotAvailable, with the saved-file
                    // message shown first for save-only choices.
                    Dispatcher.CurrentDispatcher.Invoke(() =>
                    {
                        if (IsDownloadAndSave)
                        {
                            printerInfoModel.SetUpdateFwUiToolState(UiToolState.Downloading);
                            UserInteraction.ShowMessage(string.Format(Resources.SavingFileToPath_Complete, filePath));
                        }

                        printerInfoModel.SetUpdateFwUiToolState(UiToolState.Initial_UpdateNotAvailable);
                    });

                    // Only save-only choices are recorded here on success; a download-then-program
                    // run is recorded after programming.
                    if (IsDownloadAndSave)
                    {
                        SaveDownloadFileGoogleAnalytics(printerInfoModel, true);
                    }
                }
                catch
                {
                    HideLoadingOverlay();
                    fileDownloadFailed = true;

                    // Called with false on every failure, so for a DownloadAndProgram run the
                    // download helper records only failures.
                    SaveDownloadFileGoogleAnalytics(printerInfoModel, false);                   
                    
                    printerInfoModel.SetUpdateFwUiToolState(UiToolState.Failed);

                    var updateDialogResult = GetUpdateDialogFailedResult();
                    // Any result other than Cancel, meaning Retry, lets the while condition repeat
                    // the download.
                    if (updateDialogResult == UpdateDialogFailedResult.Cancel)
                    {
                        HideLoadingOverlay();
                        break;
                    }
                }
            } while (fileDownloadFailed);
        }

        /// <summary>
        /// Maps the three download choices to the outcome values: success gives
        /// UseSavedDownloadAndSaveForFirmware and failure gives
        /// BrowseSavedDownloadAndSaveForFirmware. It records the original choice as the starting
        /// value; any other current value records nothing.
        /// </summary>
        private void SaveDownloadFileGoogleAnalytics(PrinterInfoModel printerInfoModel, bool processResult)
        {
            if (UpdateProcessResult == UpdateProcessResult.DownloadAndSave)
            {
                UpdateProcessResult = processResult ? UpdateProcessResult.UseSavedDownloadAndSaveForFirmware : UpdateProcessResult.BrowseSavedDownloadAndSaveForFirmware;

                SaveGoogleAnalytics(printerInfoModel, UpdateProcessResult.DownloadAndSave);
            }
            else if (UpdateProcessResult == UpdateProcessResult.DownloadAndSaveVariant)
            {
                UpdateProcessResult = processResult ? UpdateProcessResult.UseSavedDownloadAndSaveForFirmware : UpdateProcessResult.BrowseSavedDownloadAndSaveForFirmware;

                SaveGoogleAnalytics(printerInfoModel, UpdateProcessResult.DownloadAndSaveVariant);
            }
            else if (UpdateProcessResult == UpdateProcessResult.DownloadAndProgram)
            {
                UpdateProcessResult = processResult ? UpdateProcessResult.UseSavedDownloadAndSaveForFirmware : UpdateProcessResult.BrowseSavedDownloadAndSaveForFirmware;

                SaveGoogleAnalytics(printerInfoModel, UpdateProcessResult.DownloadAndProgram);
            }
        }

        /// <summary>
        /// Loads PrinterData.xml and walks PrinterData/PrinterTypes/PrinterType nodes in document
        /// order. It returns the child element named attributeName from the first node whose Name
        /// attribute is a substring of printerName, or null when no type matches. The document is
        /// handed back through ref so the setter can save it, and every error is rethrown wrapped
        /// with the file, printer and element names.
        /// </summary>
        private XmlNode GetPrinterDataXmlAttributeNodeFromAttributeName(ref XmlDocument xmlDocument,
                                                                        string xmlFilePath,
                                                                        string printerName,
                                                                        string attributeName)
        {
            try
            {
                var assemblyPath = TORVOVO.Common.Components.PrinterServicesWrapper.GetInstallLocation();
                var filePath = System.IO.Path.Combine(assemblyPath, "PrinterData.xml");

                if (System.IO.File.Exists(xmlFilePath))
                {
                    xmlDocument = new XmlDocument();
                    xmlDocument.Load(filePath);

                    var printerTypeNodes = xmlDocument.SelectNodes("PrinterData/PrinterTypes/PrinterType");

                    // An empty node list is treated as a broken file and throws, rather than
                    // returning "no match".
                    if (printerTypeNodes != null && printerTypeNodes.Count < 1)
                    {
                        throw new Exception($"While getting Printer Data xml attribute node, unable to locate attribute nodes in file: {filePath}.");
                    }

                    foreach (XmlNode printerTypeNode in printerTypeNodes)
                    {
                        var printerTypeName = printerTypeNode.Attributes["Name"].Value;

                        // A type node with an empty Name stops the whole lookup instead of being
                        // skipped.
                        if (string.IsNullOrEmpty(printerTypeName))
                        {
                            throw new Exception($"While getting Printer Data xml attribute node, unable to locate printer node for {printerName} in file: {filePath}");
                        }

                        // Substring matching means an earlier, shorter type name wins over a
                        // later, more specific one; example printer "AB-200" matches a type named
                        // "AB" before one named "AB-200" if "AB" comes first.
                        if (printerName.Contains(printerTypeName))
                        {
                            // SelectSingleNode treats the name as a relative path, so the value is
                            // read from a child element, not from an XML attribute.
                            return printerTypeNode.SelectSingleNode(attributeName);
                        }
                    }
                }
                else
                {
                    throw new FileNotFoundException($"While getting Printer Data xml attribute node, the file could not be found, path: {filePath}");
                }
            }
            catch (Exception e)
            {
                throw new Exception($"While getting Printer Data xml attribute node, " +
                                    $"file path: {xmlFilePath}, printer name: {printerName}, attribute name: {attributeName}, exception: ", e);
            }

            return null;
        }

        /// <summary>
        /// Returns the matched element's text, or null when the printer type or element is not
        /// found; lookup errors are wrapped again, giving nested inner exceptions.
        /// </summary>
        private string GetPrinterDataXmlAttributeValueFromAttributeName(string printerName,
                                                                        string attributeName)
        {
            try
            {
                XmlDocument xmlDocument = null;
                var printerData = System.IO.Path.Combine(PrinterServicesWrapper.GetInstallLocation(), "PrinterData.xml");

                var xmlNode = GetPrinterDataXmlAttributeNodeFromAttributeName(ref xmlDocument, printerData, printerName, attributeName);

                return xmlNode?.InnerText;
            }
            catch(Exception e)
            {
                throw new Exception($"An error occurred while getting Printer Data xml attribute value, attribute name: {attributeName}, exception: ", e);
            }
        }

        /// <summary>
        /// Fills the live version data for one printer. An offline printer gets firmware and label
        /// library "0.0", DPI 0 and no serial. A bidirectional printer is read through supply info,
        /// falling back to "0.0" and 300 DPI when the read fails or reports errors. Other printers
        /// are read from the printer object, without serial or RFID data.
        /// </summary>
        private void GetPrinterFirmwareVersions(PrinterInfoModel printerInfoModel,
                                                IUpgradablePrinter upgradablePrinter,
                                                out string firmwareVersion,
                                                out string labelLibraryVersion,
                                                out bool canUpdateYBOnly,
                                                out bool canUpdateFirmwareOnly,
                                                out int printerDpi,
                                                out string serialNumber,
                                                out bool? encodeRfidDataSupported)
        {
            firmwareVersion = null;
            labelLibraryVersion = null;
            canUpdateYBOnly = false;
            canUpdateFirmwareOnly = false;
            printerDpi = 0;
            serialNumber = null;
            encodeRfidDataSupported = null;

            // m611 printers identified by this serial number do not offer firmware upgrades
            var doesNotOfferFirmwareUpgrade = (upgradablePrinter as m611Printer)?.SerialNumberIsM611Edison(printerInfoModel.SerialNumber) ?? false;

            if (printerInfoModel != null && printerInfoModel.IsOnline)
            {
                if (Common.IsBidirectionalPrinter(printerInfoModel.DriverName))
                {
                    List<PrinterCommunicationError> errors = null;
                    var supplyInfo = PrinterServicesWrapper.GetSupplyInfoFromPrinter(printerInfoModel.PrinterName,
                                                                                            out errors,
                                                                                            false,
                                                                                            false,
                                                                                            NetworkPrintersAppName);

                    // Any reported communication error uses the fallback values, even if supply
                    // info came back.
                    if (supplyInfo?.NativeBiDi != null && errors.Count == 0)
                    {
                        try
                        {
                            // These reads are inside the try because a printer may throw
                            // NotImplementedException on one of them; values read before that
                            // point are then replaced by the fallback.
                            firmwareVersion = supplyInfo.NativeBiDi.FirmwareVersion;
                            labelLibraryVersion = supplyInfo.NativeBiDi.LabelLibraryVersion;
                            printerDpi = supplyInfo.NativeBiDi.DotsPerInch;
                            serialNumber = supplyInfo.NativeBiDi.SerialNumber;
                            encodeRfidDataSupported = supplyInfo.NativeBiDi.EncodeRfidDataSupported;
                        }
                        // catch M411 printers that don't support FwVersion bidi method
                        catch (NotImplementedException)
                        {
                            firmwareVersion = "0.0";
                            labelLibraryVersion = "0.0";
                            printerDpi = 300;
                        }
                    }
                    // ESC errors printers e.g TrueSix 300dpi
                    else
                    {
                        firmwareVersion = "0.0";
                        labelLibraryVersion = "0.0";
                        printerDpi = 300;
                    }
                }
                else
                {
                    // Non-bidirectional printers give no serial or RFID flag, so these stay null
                    // and the cache keeps its earlier values for them.
                    firmwareVersion = upgradablePrinter.FirmwareVersion;
                    labelLibraryVersion = upgradablePrinter.LabelLibraryVersion;
                    printerDpi = upgradablePrinter.PrinterDpi;
                }

                // The non-short-circuit | evaluates both operands; the result is their OR.
                canUpdateYBOnly = upgradablePrinter.IsOnlyAbleToUpdateLabelLibrary() | doesNotOfferFirmwareUpgrade;
                canUpdateFirmwareOnly = upgradablePrinter.IsOnlyAbleToUpdateFirmware();

                // correct printer state when actively offline
                if (firmwareVersion.Equals("0.0") && !doesNotOfferFirmwareUpgrade)
                {
                    printerInfoModel.IsOnline = false;
                    labelLibraryVersion = "0.0";    // avoid updating cached label libary version when offline
                }
            }
            else // when printer is offline
            {
                // Offline printers keep the label-library-only flag when the serial check matched;
                // firmware-only stays false.
                canUpdateYBOnly = doesNotOfferFirmwareUpgrade;

                firmwareVersion = "0.0";
                labelLibraryVersion = "0.0";
            }
        }

        /// <summary>
        /// Shows the modal failure dialog with Cancel and Retry buttons and blocks until it closes;
        /// the download and programming loops both use the returned choice to decide whether to
        /// retry.
        /// </summary>
        private UpdateDialogFailedResult GetUpdateDialogFailedResult()
        {
            var updateFailedDialog = new UpdateFailedDialog();
            updateFailedDialog.SetButtonsText(Resources.UpdateFailed_Cancel, Resources.UpdateFailed_Retry);
            updateFailedDialog.SetTextBlockAProblemOccuredDescription(Resources.UpdateFailed_ProblemOccured);
            var modalDialogResult = ModalDialogHelper.CreateDialog(updateFailedDialog);
            modalDialogResult.Title = Resources.UpdateFailed_Title;
            modalDialogResult.ShowDialog();
            return updateFailedDialog.UpdateDialogFailedResult;
        }

        /// <summary>
        /// Probes the printer and App Store while a wait state is active, builds the update dialog
        /// from the results and shows it modally. It then copies the dialog's mode, file path and
        /// starting choice into shared state. The returned value is the user's final choice; a
        /// probe exception makes the dialog report a connection failure with no updates available.
        /// </summary>
        private UpdateProcessResult GetUpdateDialogResult(PrinterInfoModel printerInfoModel, out UpdateProcessResult updateDialogProcessStartedResult)
        {
            UpdateDialog updateDialog = null;
            updateDialogProcessStartedResult = UpdateProcessResult.None;

            using (WaitStateManager.StartWaitState())
            {
                // Cleared so a path from an earlier run is not reused if the dialog provides none.
                UpdateFilePath = string.Empty;

                IsFirmwareUpdate = true;
                var updateAvailableFw_App = false;
                var updateAvailableYb_App = false;
                var connectionFailure = false;
                var connectionError = false;
                var printerSupportsOnlyYBUpgrade = false;
                var printerSupportsOnlyFirmwareUpgrade = false;
                var printerFirmwareResolvable = true;

                try
                {
                    var appStoreManager = new AppStoreManager();
                    // Fetched once and shared by both up-to-date checks, which filter by update
                    // type themselves.
                    var printerUpgradeInfoDtos = appStoreManager.GetPrinterUpgradeInfosFromAppStore();                    

                    // A false result from AreUpgradesUpToDate, including "could not tell", shows
                    // as "update available".
                    updateAvailableFw_App = !AreUpgradesUpToDate(printerInfoModel, UpdateType.Firmware, printerUpgradeInfoDtos, out connectionFailure);
                    updateAvailableYb_App = !AreUpgradesUpToDate(printerInfoModel, UpdateType.LabelLibrary, printerUpgradeInfoDtos, out connectionFailure);
                    printerSupportsOnlyYBUpgrade = DoesPrinterSupportOnlyYBUpgrade(printerInfoModel, out connectionError);
                    printerSupportsOnlyFirmwareUpgrade = DoesPrinterSupportOnlyFirmwareUpgrade(printerInfoModel, out connectionError);
                    printerFirmwareResolvable = IsTargetFirmwareResolvable(printerInfoModel, out connectionError);
                }
                catch
                {
                    connectionFailure = true;
                    updateAvailableFw_App = false;
                    updateAvailableYb_App = false;
                }

                // Folds probe errors into the connection-failure flag passed to the dialog.
                connectionFailure |= connectionError;
                var upgradeablePrinter = PrinterServicesWrapper.InstalledPrinters.GetPrinterInterface(printerInfoModel.PrinterName) as IUpgradablePrinter;
                var FirmwareText = Resources.Update_FirmwareFile + " " + upgradeablePrinter.FWUpgradeFileType;
                var LabelLibraryText = Resources.Update_LabelLibraryFile + " " + upgradeablePrinter.YBUpgradeFileType;

                if (printerSupportsOnlyYBUpgrade)
                {
                    IsFirmwareUpdate = false;
                }

                // Checked after the label-library-only case, so if a printer reports both flags,
                // firmware mode wins.
                if (printerSupportsOnlyFirmwareUpgrade)
                {
                    IsFirmwareUpdate = true;
                }

                string primaryText = null;
                string secondaryText = null;
                // Only when the RFID capability is unknown are the two download labels built;
                // otherwise both stay null.
                if (!printerFirmwareResolvable)
                {
                    GetMultiDownloadLabels(printerInfoModel, UpdateType.Firmware, out primaryText, out secondaryText);
                }    

                updateDialog = new UpdateDialog(IsFirmwareUpdate,
                                                FirmwareText,
                                                LabelLibraryText,
                                                updateAvailableFw_App,
                                                updateAvailableYb_App,
                                                connectionFailure,
                                                printerInfoModel.IsOnline,
                                                printerSupportsOnlyYBUpgrade,
                                                printerSupportsOnlyFirmwareUpgrade,
                                                !printerFirmwareResolvable,
                                                primaryText,
                                                secondaryText
                                                );

                if (updateDialog == null)
                {
                    return UpdateProcessResult.AbortUpdateDialog;
                }

                if (!printerSupportsOnlyYBUpgrade)
                {
                    // Skipped for label-library-only printers so the dialog keeps its
                    // label-library mode.
                    updateDialog.FirmwareMode(this, null);
                }
            }

            // Shown after the using block, so the wait state has ended before the modal dialog
            // appears.
            var modalDialogResult = ModalDialogHelper.CreateDialog(updateDialog);
            modalDialogResult.Title = Resources.Update_PrinterUpdates;
            modalDialogResult.ShowDialog();

            // These dialog values drive every later step, replacing the defaults set above.
            IsFirmwareUpdate = updateDialog.IsFirmwareMode;
            UpdateFilePath = updateDialog.FileDownloadPath;
            updateDialogProcessStartedResult = updateDialog.UpdateProcessStartedResult;

            return updateDialog.UpdateProcessResult;
        }

        /// <summary>
        /// Builds two download-button labels, "&lt;button text&gt;: &lt;driver&gt;" and "&lt;button
        /// text&gt;: &lt;driver&gt; RFID", only for printers matched by the driver check and only
        /// for firmware; otherwise both stay null.
        /// </summary>
        private void GetMultiDownloadLabels(PrinterInfoModel printerInfoModel, UpdateType updateType, out string primaryLabel, out string secondaryLabel)
        {
            primaryLabel = null;
            secondaryLabel = null;

            var baseLabel = Resources.Update_ButtonDownloadOnly;
            var driverName = printerInfoModel.DriverName;

            if (Common.IsBradyi7500Printer(driverName))
            {
                if (updateType == UpdateType.Firmware)
                {
                    primaryLabel = $"{baseLabel}: {driverName}";
                    secondaryLabel = $"{baseLabel}: {driverName} RFID";
                }
            }
        }

        /// <summary>
        /// Returns the highest-version App Store entry whose PrinterName matches the printer's
        /// alias (or the override) ignoring case, for the given update type. A null list is fetched
        /// and filtered; any error, including an unparseable version during sorting, is logged and
        /// gives null.
        /// </summary>
        private PrinterUpgradeInfoDto GetUpdateDataTransferObject(IEnumerable<PrinterUpgradeInfoDto> printerUpgradeInfoDtos,
                                                                  PrinterInfoModel printerInfoModel,
                                                                  UpdateType updateType,
                                                                  string aliasOverride = null)
        {
            PrinterUpgradeInfoDto printerUpgradeInfoDto = null;

            try
            {
                printerUpgradeInfoDtos ??= new AppStoreManager().GetPrinterUpgradeInfosFromAppStore().Where(i => i.UpdateTypeValue == updateType);

                // The override bypasses mapping, which is how a variant download picks a package
                // the printer's own context would not map to.
                var appStoreAlias = aliasOverride ?? PrinterAppStoreMapper.GetAppStoreAlias(printerInfoModel.ToAppStoreContext(), updateType);
                // The type is filtered again here so an unfiltered list from GetUpdateDialogResult
                // works too; sorting uses Version.Parse, so "1.10" ranks above "1.9", which a
                // string sort would reverse.
                printerUpgradeInfoDto = printerUpgradeInfoDtos?.Where(i => i.PrinterName.Equals(appStoreAlias, StringComparison.OrdinalIgnoreCase) &&
                                                                           i.UpdateTypeValue == updateType)
                                                                           .OrderByDescending(v => System.Version.Parse(v.Version))
                                                                           .FirstOrDefault();
            }
            catch (Exception e)
            {
                var errorMessage = $"Cannot get update URI string from App Store using DTO, exception: {e.Message}";
                BWServiceLocator.Current.GetLogger<MWNetworkPrintersApp>().Error(errorMessage);
                printerUpgradeInfoDto = null;
            }

            return printerUpgradeInfoDto;
        }

        /// <summary>
        /// Opens the zip, reads Upgrade.json, and takes the candidate version from the main
        /// binary's component entry plus the expected MD5 of three named components. It computes
        /// the actual MD5 of the same three entries in the same index order. Any failure, including
        /// a component missing from the JSON, is rethrown as a new Exception carrying the message
        /// text.
        /// </summary>
        private void GetUpgradeInfoFromPiclLiteUpgradePackage(string upgradeFilePath,
                                                              out string candidateVersion,
                                                              out string[] fileHashes,
                                                              out string[] calculatedHashes)
        {
            candidateVersion = null;
            // Both arrays are fixed at three slots whose order must match between expected and
            // calculated hashes.
            fileHashes = new string[3];
            calculatedHashes = new string[3];

            try
            {
                if (!File.Exists(upgradeFilePath))
                {
                    throw new FileNotFoundException($"While getting upgrade info (firmware version and file MD5 hash) from upgrade package: file not found: {upgradeFilePath}"); 
                }

                using (var zipFile = new ZipFile(upgradeFilePath))
                {
                    if (!zipFile.ContainsEntry("Upgrade.json"))
                    {
                        throw new Exception("While getting upgrade info (firmware version and file MD5 hash) from upgrade package: zip file entry not found: Upgrade.json");
                    }

                    var upgradeJsonZipEntryFile = zipFile.Entries.FirstOrDefault(e => e.FileName == "Upgrade.json") ??
                        throw new NullReferenceException($"While getting upgrade info (firmware version and file MD5 hash) from upgrade package: {upgradeFilePath}, Upgrade.json file object cannot be equal to null");

                    using (var zipEntryStream = new MemoryStream())
                    {
                        upgradeJsonZipEntryFile.Extract(zipEntryStream);

                        // Rewound so the reader starts at the first byte of the extracted JSON.
                        zipEntryStream.Position = 0;

                        var reader = new StreamReader(zipEntryStream);
                        var json = reader.ReadToEnd();
                        var javaScriptSerializer = new JavaScriptSerializer();

                        var deserializedUpgrade = javaScriptSerializer.Deserialize<PiclLiteUpgradePackageComponents>(json);

                        // A missing component returns null from FirstOrDefault and the dereference
                        // throws, which the catch below wraps.
                        candidateVersion = deserializedUpgrade.Components.FirstOrDefault(c => c.Name == "Artemis.bin").Version;

                        fileHashes[0] = deserializedUpgrade.Components.FirstOrDefault(c => c.Name == "stm32wb5x_BLE_Stack_full_fw.bin").MD5;
                        fileHashes[1] = deserializedUpgrade.Components.FirstOrDefault(c => c.Name == "BleHipBridge.bin").MD5;
                        fileHashes[2] = deserializedUpgrade.Components.FirstOrDefault(c => c.Name == "Artemis.bin").MD5;
                    }

                    // Hashes are computed while the zip is still open, after the JSON stream has
                    // been disposed.
                    calculatedHashes[0] = CalculateFileMD5Hash(zipFile, "stm32wb5x_BLE_Stack_full_fw.bin");
                    calculatedHashes[1] = CalculateFileMD5Hash(zipFile, "BleHipBridge.bin");
                    calculatedHashes[2] = CalculateFileMD5Hash(zipFile, "Artemis.bin");
                }
            }
            catch (Exception e)
            {
                throw new Exception($"While getting upgrade info (firmware version and file MD5 hash) from upgrade package: {upgradeFilePath}, exception: {e.Message}");
            }
        }

        /// <summary>
        /// Does nothing once the helper is gone, so the failure paths can hide the overlay more
        /// than once.
        /// </summary>
        private void HideLoadingOverlay()
        {
            if (LoadingSplashScreenHelper != null)
            {
                LoadingSplashScreenHelper.Dispose();
                LoadingSplashScreenHelper = null;
            }
        }

        private bool IsCandidateFirmwareVersionGreater(string candidateVersion, string currentVersion)
        {
            // fallback if current version is invalid
            if (!System.Version.TryParse(currentVersion, out System.Version currentVersionObj))
            {
                currentVersionObj = new System.Version("0.0.0.0");
            }

            var candidateVersionObj = new System.Version(candidateVersion);

            if (candidateVersionObj >= currentVersionObj)
            {
                return true;
            }

            return false;
        }

        private void OnWebClientDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // An error reaches GetDownloadFile through the download task, and a dropped connection
            // is checked there once it has ended.
            var webClientEx = (WebClientExtended)sender;
            webClientEx.Dispose();
        }

        /// <summary>
        /// Sends the package at UpdateFilePath to the printer and lets the user retry after
        /// failures. Pre-checks run on each attempt and can stop the run with a message and failed
        /// analytics. A missing file is only logged. The finally block always hides the overlay
        /// and, on success, sets the Rebooting state and shows the completion message.
        /// </summary>
        private void ProgramFileFromUpdateFilePath(PrinterInfoModel printerInfoModel, RefreshPrintersDelegate refreshPrintersDelegate)
        {
            var success = false;

            try
            {
                if (!File.Exists(UpdateFilePath))
                {
                    throw new FileNotFoundException($"While getting upgrade file from path: {UpdateFilePath}, the file was not found");
                }

                // flash printer and display error dialogs allowing retry if flash does not succeed
                do
                {
                    if (LoadingSplashScreenHelper == null)
                    {
                        // HideLoadingOverlay nulls the helper on failure, so a retry builds a new
                        // one here.
                        LoadingSplashScreenHelper = new SplashScreenHelper(ApplicationBase.MainWindowHandleForSingleton);
                    }

                    if (IsFirmwareUpdate)
                    {
                        LoadingSplashScreenHelper.Show(() =>
                            CenteredCircularProgressBarWithBodyText.Create(Resources.UpgradeSpinner_FirmwareUpdate,
                                Resources.TimeWarning_FirmwareUpgradeWarningMessage));
                    }
                    else
                    {
                        LoadingSplashScreenHelper.Show(() =>
                            CenteredCircularProgressBarWithBodyText.Create(Resources.UpgradeSpinner_LabelLibraryUpdate,
                                Resources.TimeWarning_LabelLibraryUpgradeWarningMessage));
                    }

                    printerInfoModel.SetUpdateFwUiToolState(UiToolState.Installing);

                    try
                    {
                        // Looked up again on each attempt so a retry uses the wrapper's current
                        // printer object.
                        var upgradeablePrinter = PrinterServicesWrapper.InstalledPrinters.GetPrinterInterface(printerInfoModel.PrinterName) as IUpgradablePrinter;

                        // Only for printers matched by this check: the package is validated and
                        // compared with the current firmware before anything is sent. A rejected
                        // downgrade ends the run with a message, while an invalid package throws
                        // into the retry dialog.
                        if (IsFirmwareUpdate && Common.IsSyranexM511Printer(upgradeablePrinter.PrinterInfo.Name))
                        {
                            if (!CanUpgradePiclLiteFirmware(upgradeablePrinter))
                            {
                                HideLoadingOverlay();

                                var errorMessage = "While testing upgrade file version, the candidate version is an older revision than the current version installed, downgrading is not supported";
                                BWServiceLocator.Current.GetLogger<MWNetworkPrintersApp>().Warn(errorMessage);

                                UserInteraction.ShowMessage(Resources.InstallingFirmware_DowngradeError);

                                SaveProgramFileGoogleAnalytics(printerInfoModel, false);

                                return;
                            }
                        }

                        // this [Airmail] error applies to S3700-100 v1.61 (firmware version 8) only, more recent firmware includes 
                        // S3700-256/TNC support which has target printer compatibility check (firmware version 32 and higher)
                        if (Common.IsSyranexS3700Printer(upgradeablePrinter.PrinterInfo.Name)) 
                        {
                            var s3700User100Error = "907A49D7-F54B-4706-A8C2-12A56DFC5E65";

                            // The run continues only when the printer's reported user error text
                            // contains this value; otherwise a message is shown and the run ends
                            // as failed without sending anything.
                            if (!upgradeablePrinter.BidirectionalInfo.ReportedUserError.Contains(s3700User100Error))
                            {
                                HideLoadingOverlay();

                                BWServiceLocator.Current.GetLogger<MWNetworkPrintersApp>().Warn(
                                    $"While downloading upgrade file, {Resources.InstallingFirmware_ReportedUserErrorDisplayed}");
                                UserInteraction.ShowMessage(Resources.InstallingFirmware_ReportedUserErrorDisplayed);

                                SaveProgramFileGoogleAnalytics(printerInfoModel, false);

                                return;
                            }
                        }

                        // refresh printer services wrapper
                        PrinterServicesWrapper.RefreshPrinterServicesWrapper(PrinterConnections.LocalConnection, RefreshInstalledPrintersMode.RefreshFirmwareInfo, true);

                        // Convert.ToBoolean returns false for a null string, so a missing element
                        // means false; text other than true/false throws FormatException into the
                        // retry handling.
                        var isBcsUsbPrinter = Convert.ToBoolean(GetPrinterDataXmlAttributeValueFromAttributeName(upgradeablePrinter.PrinterInfo.Name,
                                                                                                                 "IsBcsUsbPrinter"));

                        //*** upgrade printer
                        BWServiceLocator.Current.GetLogger<MWNetworkPrintersApp>().Info($"Upgrading started, from storage location: {UpdateFilePath}");

                        // fw or y/b
                        if (IsFirmwareUpdate)
                        {
                            BWServiceLocator.Current.GetLogger<MWNetworkPrintersApp>().Info($"Upgrading started, firmware from storage location: {UpdateFilePath}");
                            upgradeablePrinter.SendUpgradePackage(UpdateFilePath, UpgradeTypeEnum.Firmware, isBcsUsbPrinter);
                        }
                        else
                        {
                            BWServiceLocator.Current.GetLogger<MWNetworkPrintersApp>().Info($"Upgrading started, YB from storage location: {UpdateFilePath}");
                            upgradeablePrinter.SendUpgradePackage(UpdateFilePath, UpgradeTypeEnum.LabelLibrary, isBcsUsbPrinter);                            
                        }

                        BWServiceLocator.Current.GetLogger<MWNetworkPrintersApp>().Info($"Upgrading complete");

                        // rescan
                        if (refreshPrintersDelegate != null)
                        {
                            // The rescan runs right after the package is sent and before the
                            // success is recorded.
                            refreshPrintersDelegate.Invoke();
                        }

                        SaveProgramFileGoogleAnalytics(printerInfoModel, true);
                    }
                    catch (Exception e)
                    {
                        BWServiceLocator.Current.GetLogger<MWNetworkPrintersApp>().Error(e.Message);
                     
                        printerInfoModel.SetUpdateFwUiToolState(UiToolState.Failed);
                        
                        HideLoadingOverlay();
                        
                        // After Cancel the return still runs the finally block with success false,
                        // which hides the overlay.
                        var result = GetUpdateDialogFailedResult();
                    
                        if (result == UpdateDialogFailedResult.Cancel)
                        {
                            SaveProgramFileGoogleAnalytics(printerInfoModel, false);
                            return;
                        }
                        else
                        {
                            SaveProgramFileGoogleAnalytics(printerInfoModel, false, true);
                        }

                        continue;
                    }

                    // Reached only when the send and everything before it succeeded, which ends
                    // the loop.
                    success = true;
                }
                while (!success);
            }
            catch (Exception e)
            {
                BWServiceLocator.Current.GetLogger<MWNetworkPrintersApp>().Error(e.Message);
            }
            finally
            {
                if (success)
                {
                    printerInfoModel.SetUpdateFwUiToolState(UiToolState.Rebooting);
                    HideLoadingOverlay();

                    // Only firmware updates on the listed driver families get the alternative
                    // completion message; label-library updates always get the generic one.
                    if (IsFirmwareUpdate && (Common.IsBradyi7500Printer(printerInfoModel.DriverName) ||
                                                         Common.IsSyranexJ7300Printer(printerInfoModel.DriverName) ||
                                                         Common.IsBradyi3311Printer(printerInfoModel.DriverName) ||
                                                         Common.IsBradyi4311Printer(printerInfoModel.DriverName) ||
                                                         Common.IsBradyi5311Printer(printerInfoModel.DriverName) ||
                                                         Common.IsSyranexM811JPrinter(printerInfoModel.DriverName)))
                    {
                        UserInteraction.ShowMessage(Resources.InstallingFirmwareI7500_Complete);
                    }
                    else
                    {
                        UserInteraction.ShowMessage(Resources.InstallingFirmware_Complete);
                    }
                }
                else
                {
                    HideLoadingOverlay();
                }
            }
        }

        /// <summary>
        /// Maps the two programming choices to outcome values: success gives
        /// UseSavedDownloadAndSaveForFirmware and failure gives
        /// BrowseSavedDownloadAndSaveForFirmware. It records the original choice as the starting
        /// value; other current values record nothing.
        /// </summary>
        private void SaveProgramFileGoogleAnalytics(PrinterInfoModel printerInfoModel, bool processResult, bool retry = false)
        {
            if (UpdateProcessResult == UpdateProcessResult.DownloadAndProgram)
            {
                UpdateProcessResult = processResult ? UpdateProcessResult.UseSavedDownloadAndSaveForFirmware : UpdateProcessResult.BrowseSavedDownloadAndSaveForFirmware;

                SaveGoogleAnalytics(printerInfoModel, UpdateProcessResult.DownloadAndProgram);
            }
            else if (UpdateProcessResult == UpdateProcessResult.UseSavedDownloadAndProgram)
            {
                UpdateProcessResult = processResult ? UpdateProcessResult.UseSavedDownloadAndSaveForFirmware : UpdateProcessResult.BrowseSavedDownloadAndSaveForFirmware;

                SaveGoogleAnalytics(printerInfoModel, UpdateProcessResult.UseSavedDownloadAndProgram);
            }
        }

        /// <summary>
        /// Resolves a printer name from dialog parameter or printer info model ui data 
        /// </summary>
        /// <param name="printerInfoModel">The printer info model bound to ui tool data</param>
        /// <param name="passedInPrinterName">A printer name from print dialog (for windows update PrintServerSoftwareInstall task)</param>
        /// <returns></returns>
        public string ResolvePrinterName(PrinterInfoModel printerInfoModel, string passedInPrinterName)
        {
            // A name passed in wins; otherwise the discovered printer whose name equals the
            // model's name is used, and the result is null when there is no match or no model.
            return passedInPrinterName ??
                   PrinterServicesWrapper.InstalledPrinters
                                         .GetDiscoveredPrinterNamesWithContext()
                                         .FirstOrDefault(n => n.PrinterName == printerInfoModel?.PrinterName)?
                                         .PrinterName;
        }

        /// <summary>
        /// A variant download for printers matched by the driver check always uses the mapper's
        /// fixed alternative ID; every other case uses the normal alias for the printer's context
        /// and the given update type.
        /// </summary>
        private string ResolveAppStoreAlias(PrinterInfoModel printerInfoModel, 
                                            UpdateType updateType, 
                                            UpdateProcessResult result)
        {
            if (result == UpdateProcessResult.DownloadAndSaveVariant)
            {
                if (Common.IsBradyi7500Printer(printerInfoModel.DriverName)) return PrinterAppStoreMapper.I7500_FALCON_ID;
            }

            return PrinterAppStoreMapper.GetAppStoreAlias(printerInfoModel.ToAppStoreContext(), updateType);
        }

        /// <summary>
        /// Writes the text of the matched child element and saves the whole document back to the
        /// same PrinterData.xml. A printer or element that is not found makes the dereference
        /// throw, and the error is rethrown wrapped with the element name and value.
        /// </summary>
        private void SetPrinterDataXmlAttributeValueFromAttributeName(string printerName,
                                                               string attributeName,
                                                               string attributeValue)
        {
            try
            {
                XmlDocument xmlDocument = null;
                var printerData = System.IO.Path.Combine(PrinterServicesWrapper.GetInstallLocation(), "PrinterData.xml");

                var xmlNode = GetPrinterDataXmlAttributeNodeFromAttributeName(ref xmlDocument, printerData, printerName, attributeName);
                xmlNode.InnerText = attributeValue;
                xmlDocument.Save(printerData);
            }
            catch(Exception e)
            {
                throw new Exception($"An error occurred while setting Printer Data xml attribute value, attribute name: {attributeName}, attribute value: {attributeValue}, exception: ", e);
            }
        }

        /// <summary>
        /// Dispatches on the user's choice. A download-then-program run downloads first so
        /// UpdateFilePath points at the new file before programming, and a saved-file run programs
        /// the dialog's path directly. The save choices only download, the variant one with an
        /// alias override. It is async void, so its caller does not wait for it to finish.
        /// </summary>
        private async void UpdatePrinterWithFileOnDirPath(PrinterInfoModel printerInfoModel, RefreshPrintersDelegate refreshPrintersDelegate)
        {
            switch (UpdateProcessResult)
            {
                case UpdateProcessResult.DownloadAndProgram:
                    await GetFileFromDownloadService(printerInfoModel);
                    // Runs even after a download the user cancelled; UpdateFilePath then still
                    // holds the dialog's path, and a missing file is only logged by the
                    // programming step.
                    ProgramFileFromUpdateFilePath(printerInfoModel, refreshPrintersDelegate);
                    break;
                case UpdateProcessResult.UseSavedDownloadAndProgram:
                    ProgramFileFromUpdateFilePath(printerInfoModel, refreshPrintersDelegate);
                    break;
                case UpdateProcessResult.DownloadAndSave:
                    await GetFileFromDownloadService(printerInfoModel);
                    break;
                case UpdateProcessResult.DownloadAndSaveVariant:
                    // The update type follows the dialog's mode, but the override for printers
                    // matched by the driver check ignores it.
                    var updateType = IsFirmwareUpdate ? UpdateType.Firmware : UpdateType.LabelLibrary;
                    var appstoreAlias = ResolveAppStoreAlias(printerInfoModel, updateType, UpdateProcessResult);
                    await GetFileFromDownloadService(printerInfoModel, appstoreAlias);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Treats null, empty, "0" and "0.0" as no value, matching the "0.0" sentinel used for
        /// offline reads; "0.00" or "1" counts as a value.
        /// </summary>
        internal static bool HasValue(string value) => !string.IsNullOrEmpty(value) && value != "0" && value != "0.0";

        #endregion
    }
}
