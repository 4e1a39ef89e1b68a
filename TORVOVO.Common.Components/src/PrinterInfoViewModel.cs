/*
 * Turns a printer's connection state and batches of device property records into a display model:
 * a status icon, a status title and description, battery, supply and ribbon readings, and a list
 * of pending print jobs. MapPiclPropertiesToModel first refreshes the job list. It then sends each
 * record through one ordered else-if chain keyed by property keys or component substrings, and
 * rebuilds the queue entries at the end. Supply and ribbon readings move between live check models
 * and cache models as their invalid flags change, so an invalid part is cleared from view and can
 * be restored later from its cache. Errors and warnings go to an optional callback as a snapshot
 * of the printer name and current status. InitializeOfflinePrinterStatus creates the check and
 * cache models that the mapping branches write into, so it belongs before the first property
 * batch.
 */
using ME.MonitoringEngineShared;
using ME.MonitoringEngineShared.Commands;
using TORVOVO.CommonData;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using PrintEngine.LabelPartsDB;
using PrintEngine.Printing;
using System;
using System.Collections.Generic;
using System.Linq;
using static TORVOVO.Common.Components.Properties.Resources;
using InchExtensions = PrintEngine.Common.Framework.Extensions.DoubleExtensions;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// ViewModel object for PrinterInfo.
    /// </summary>
    public partial class PrinterInfoViewModel : ViewModelBase<PrinterInfoModel>, ICloneable
    {
        /// <summary>
        /// The manual part tag to detect if a part is manual.
        /// </summary>
        private const string ManualPartTag = "MANUAL";

        /// <summary>
        /// The analytics service.
        /// </summary>
        private readonly IAnalyticsService _analyticsService;

        /// <summary>
        /// The printer info icon number
        /// </summary>
        private PrinterInfoStatusType _printerInfoIconNumber;

        /// <summary>
        /// The ribbon available
        /// </summary>
        private int _ribbonAvailable = -1;

        /// <summary>
        /// The ribbon remaining
        /// </summary>
        private int _ribbonRemaining = -1;

        /// <summary>
        /// The substrate remaining
        /// </summary>
        private int _substrateRemaining = -1;

        /// <summary>
        /// The substrate available
        /// </summary>
        private int _substrateAvailable = -1;

        /// <summary>
        /// The substrate height in inches
        /// </summary>
        private double _substrateHeightInInches = -1;

        /// <summary>
        /// The list of jobs.
        /// </summary>
        private readonly PrintJobsList _printJobsList = new PrintJobsList();

        /// <summary>
        /// Represents the method that will handle the PrinterStatusErrorOrWarningFound event.
        /// </summary>
        /// <param name="printerStatusData">The printer status data</param>
        public delegate void PrinterStatusErrorOrWarningFound(PrinterInfoStatusAnalyticsData printerStatusData);

        /// <summary>
        /// Initializes a new instance of the <see cref="PrinterInfoViewModel" /> class.
        /// </summary>
        public PrinterInfoViewModel()
        {
            // Only the model is created here; InitializeOfflinePrinterStatus is what replaces the
            // check and cache models with fresh typed instances and sets the lost-connection
            // status.
            Model = new PrinterInfoModel();
        }

        /// <summary>
        /// Occurs when [printer status error or warning found].
        /// </summary>
        public PrinterStatusErrorOrWarningFound OnPrinterStatusErrorOrWarningFound { get; set; }

        internal PrinterInfoButtonControlLocation AnalyticsLocation { get; set; }

        /// <summary>
        /// Gets a value indicating whether [printer info icon number].
        /// </summary>
        public PrinterInfoStatusType PrinterInfoIconNumber
        {
            get
            {
                return _printerInfoIconNumber;
            }
            set
            {
                if (_printerInfoIconNumber != value)
                {
                    _printerInfoIconNumber = value;
                }
                // The change notification is raised on every assignment, including a repeat of the
                // current value, so bindings re-read the icon each time a status pass assigns it.
                RaisePropertyChanged(nameof(PrinterInfoIconNumber));
            }
        }

        /// <summary>
        /// Gets a value indicating whether [queue tab visible].
        /// </summary>
        public bool QueueTabVisible { get; set; }

        /// <summary>
        /// Maps the itac connection status to model.
        /// </summary>
        /// <param name="connectionStatus">The itac sdk connection status.</param>
        public void MapPiclConnectionStatusToModel(ConnectionStatus connectionStatus)
        {
            // A connected printer shows Ready; a disconnected one first shows Error and raises the
            // callback, and the block below may then override that with LostConnection.
            if (connectionStatus.IsConnected)
            {
                PrinterInfoIconNumber = PrinterInfoStatusType.Ready;
            }
            else if (!connectionStatus.IsConnected)
            {
                PrinterInfoIconNumber = PrinterInfoStatusType.Error;
                // Model.Status.Type and Title are not updated on this path, so the callback
                // payload carries the title and type left from the previous status.
                NotifyFoundPrinterInfoStatus_ErrorWarning(PrinterInfoStatusType.Error);
            }

            // Reset the status and checks if the connection is lost and not being re-established.
            if (!connectionStatus.IsConnected && !connectionStatus.IsConnecting)
            {
                // This block runs only when the printer is neither connected nor reconnecting.
                // Example: IsConnected false and IsConnecting true keeps the Error icon set above,
                // while both false replaces it with LostConnection and zeroes every check. Device
                // names and the cache models are left untouched, so a later restore can still use
                // them.
                PrinterInfoIconNumber = PrinterInfoStatusType.LostConnection;
                Model.Status.Type = PrinterInfoStatusType.LostConnection;
                Model.Status.Description = string.Empty;
                Model.Status.Title = string.Empty;
                Model.BatteryCheck.HasInstalledDevice = false;
                Model.BatteryCheck.Value = 0;
                Model.RibbonCheck.HasInstalledDevice = false;
                Model.RibbonCheck.Value = 0;
                Model.RibbonCheck.PartDimensions = "";
                Model.SupplyCheck.HasInstalledDevice = false;
                Model.SupplyCheck.Value = 0;
                Model.SupplyCheck.PartDimensions = "";
                Model.WirelessCheck.HasInstalledDevice = false;
                Model.WirelessCheck.Value = 0;
            }
        }

        /// <summary>
        /// Maps the itac properties to model.
        /// </summary>
        /// <param name="deviceRecords">The itac sdk device records.</param>
        public void MapPiclPropertiesToModel(DeviceRecord[] deviceRecords)
        {
            // Update the dependent jobs list first so that appropriate size can be determined
            _printJobsList.Update(deviceRecords);

            // Holds the last severity text seen in this batch; the title branch further down reads
            // it to avoid replacing a "Question" title with one from the driver.
            string errorOrInfo = string.Empty;
            // Starts as Ready and is raised only by an Error, Warning or Info severity record. The
            // flag branches below pass it to the callback, so their notifications depend on
            // whether a severity record has already been processed in this batch.
            var printerStatus = PrinterInfoStatusType.Ready;

            // Each record takes the first branch of the chain that matches it. Many tests are
            // substring checks on Component, so a component that contains two of the listed
            // substrings is handled only by the earlier branch.
            foreach (var deviceRecord in deviceRecords)
            {
                // Severity records are recognised by either severity property key, or by a
                // component containing "0006", whose value is a boolean rather than a severity
                // word.
                if (PropertyKeys.PerMainAndAppsDisplayedErrorSeverityPropertyKey.Matches(deviceRecord.Component, deviceRecord.GUID) || PropertyKeys.AppsDisplayedErrorSeverityPropertyKey.Matches(deviceRecord.Component, deviceRecord.GUID) || deviceRecord.Component.Contains("0006"))
                {
                    // Fetch exact severity
                    var severity = deviceRecord.Value;

                    // Check HCA Error
                    if (deviceRecord.Component.Contains("0006") && deviceRecord.Value.Contains("True"))
                    {
                        // For a "0006" record a value containing "True" becomes "Error"; any other
                        // value, such as "False", falls through to the default case below and
                        // shows Ready.
                        severity = "Error";
                    }

                    // This test uses substring matching while the switch below needs an exact
                    // value, so a value such as "SevereError" fetches the title here but is then
                    // handled by the default Ready case.
                    if (severity.Contains("Error") || severity.Contains("Warning") || severity.Contains("Info"))
                    {
                        // Generating analytics event if this printer status is for error or warning or info
                        if (_analyticsService is not null && _analyticsService.IsAnalyticsEnabled is true)
                        {
                            // Runs only when an analytics service is present and enabled. It scans
                            // the whole batch for the first title record, so the title is set
                            // before the switch below and before any notification reads it.
                            foreach (var record in deviceRecords)
                            {
                                if (PropertyKeys.PerMainAndAppsDisplayedErrorTitlePropertyKey.Matches(record.Component, record.GUID) || PropertyKeys.AppsDisplayedErrorTitlePropertyKey.Matches(record.Component, record.GUID))
                                {
                                    Model.Status.Title = record.Value;
                                    break;
                                }
                            }
                        }
                    }

                    // Recorded before the switch so that title records that come later in the
                    // array see which severity was reported.
                    errorOrInfo = severity;
                    // The cases compare the whole string exactly, and the text is case-sensitive.
                    switch (severity)
                    {
                        case "Error":
                            // Display red error icon.
                            PrinterInfoIconNumber = PrinterInfoStatusType.Error;
                            Model.Status.Type = PrinterInfoStatusType.Error;
                            // Raising the local status makes every later flag or title record in
                            // this batch notify as Error.
                            printerStatus = PrinterInfoStatusType.Error;
                            NotifyFoundPrinterInfoStatus_ErrorWarning(PrinterInfoStatusType.Error);
                            break;
                        case "Warning":
                            // Display yellow warning icon.
                            PrinterInfoIconNumber = PrinterInfoStatusType.Warning;
                            Model.Status.Type = PrinterInfoStatusType.Warning;
                            // Later flag records in this batch will notify as Warning unless a
                            // following severity record changes printerStatus.
                            printerStatus = PrinterInfoStatusType.Warning;
                            NotifyFoundPrinterInfoStatus_ErrorWarning(PrinterInfoStatusType.Warning);
                            break;
                        case "Info":
                            // Display yellow warning icon.
                            PrinterInfoIconNumber = PrinterInfoStatusType.Warning;
                            // Info is folded into Warning for the icon, the model and the
                            // callback, so nothing downstream can tell the two apart.
                            Model.Status.Type = PrinterInfoStatusType.Warning;
                            printerStatus = PrinterInfoStatusType.Warning;
                            NotifyFoundPrinterInfoStatus_ErrorWarning(PrinterInfoStatusType.Warning);
                            break;
                        case "Question":
                            // Display green ready icon.
                            PrinterInfoIconNumber = PrinterInfoStatusType.Ready;
                            // Question shows Ready but leaves printerStatus unchanged, so an Error
                            // found earlier in the same batch still drives later notifications.
                            Model.Status.Type = PrinterInfoStatusType.Ready;
                            Model.Status.Title = PrinterStatus_Ready;
                            break;
                        default:
                            // Display green ready icon (ready servicing fault).
                            PrinterInfoIconNumber = PrinterInfoStatusType.Ready;
                            // This case catches the "False" text of "0006" records and any
                            // unrecognised severity word; like Question, it leaves printerStatus
                            // unchanged.
                            Model.Status.Type = PrinterInfoStatusType.Ready;
                            Model.Status.Title = PrinterStatus_Ready;
                            break;
                    }
                }

                //// Error flags

                //// Check if Battery Too Low.
                else if (deviceRecord.Component.Contains("0021") && bool.TryParse(deviceRecord.Value, out bool batteryVoltageTooLow) && batteryVoltageTooLow)
                {
                    // The title is set before the notify call because the callback payload copies
                    // Model.Status.Title. Example: if this flag record comes before any severity
                    // record, printerStatus is still Ready and the callback is not raised,
                    // although the title changes. A false or unparsable flag is not handled here;
                    // the record keeps moving through the rest of the chain.
                    Model.Status.Title = PrinterErrorStatus_BatteryTooLowForPrint;
                    NotifyFoundPrinterInfoStatus_ErrorWarning(printerStatus);
                }

                //// Check if Cutter Jam.
                else if (deviceRecord.Component.Contains("0005") && bool.TryParse(deviceRecord.Value, out bool cutterJamCutAgain) && cutterJamCutAgain)
                {
                    Model.Status.Title = PrinterErrorStatus_CutterJamPressCut;
                    NotifyFoundPrinterInfoStatus_ErrorWarning(printerStatus);
                }

                //// Check if Substrate Remaining Out.
                else if (deviceRecord.Component.Contains("001C") && bool.TryParse(deviceRecord.Value, out bool substrateRemainingOut) && substrateRemainingOut)
                {
                    // Same pattern as the other flag branches: the title is set first, then
                    // printerStatus decides whether the callback runs.
                    Model.Status.Title = PrinterErrorStatus_SubstrateRemainingOut;
                    NotifyFoundPrinterInfoStatus_ErrorWarning(printerStatus);
                }

                //// Check if Out Of Media.
                else if (deviceRecord.Component.Contains("0025") && bool.TryParse(deviceRecord.Value, out bool outOfMedia) && outOfMedia)
                {
                    Model.Status.Title = PrinterErrorStatus_OutOfMedia;
                    NotifyFoundPrinterInfoStatus_ErrorWarning(printerStatus);
                }

                //// Check if Head Open Lock.
                else if (deviceRecord.Component.Contains("0066") && bool.TryParse(deviceRecord.Value, out bool headOpenLock) && headOpenLock)
                {
                    Model.Status.Title = PrinterErrorStatus_HeadOpenLock;
                    NotifyFoundPrinterInfoStatus_ErrorWarning(printerStatus);
                }

                //// Check if the substrate is misaligned.
                else if (deviceRecord.Component.Contains("005A") && bool.TryParse(deviceRecord.Value, out bool substrateMisaligned) && substrateMisaligned)
                {
                    Model.Status.Title = PrinterErrorStatus_LeadingEdgeError;
                    NotifyFoundPrinterInfoStatus_ErrorWarning(printerStatus);
                }

                //// Check if Substrate Stall.
                else if (deviceRecord.Component.Contains("0061") && bool.TryParse(deviceRecord.Value, out bool substrateStall) && substrateStall)
                {
                    Model.Status.Title = PrinterErrorStatus_SubstrateStallError;
                    NotifyFoundPrinterInfoStatus_ErrorWarning(printerStatus);
                }

                //// Check if Authentic Parts and Invalid/Empty Media.
                else if (deviceRecord.Component.Contains("000A") && bool.TryParse(deviceRecord.Value, out bool authenticPartsEmptyRemaining) && authenticPartsEmptyRemaining && !IsSupplyInvalid(deviceRecords))
                {
                    // This branch applies only while the supply is not reported invalid. When
                    // IsSupplyInvalid is true, a "000A" record drops through to the
                    // substrate-invalid branch, which clears the supply and may set the same
                    // title.
                    Model.Status.Title = PrinterErrorStatus_InvalidMediaWithAuthenticParts;
                    NotifyFoundPrinterInfoStatus_ErrorWarning(printerStatus);
                }

                //// Battery Remaining
                else if (deviceRecord.Component.Contains("0001"))
                {
                    // Example: "MediumAbove" stores 70 and "CriticallyLow" stores 1. An
                    // unrecognised level leaves the previous percentage in place.
                    switch (deviceRecord.Value)
                    {
                        case "High":
                            Model.BatteryCheck.Value = 100;
                            break;
                        case "MediumAbove":
                            Model.BatteryCheck.Value = 70;
                            break;
                        case "Medium":
                            Model.BatteryCheck.Value = 50;
                            break;
                        case "Low":
                            Model.BatteryCheck.Value = 30;
                            break;
                        case "CriticallyLow":
                            Model.BatteryCheck.Value = 1;
                            break;
                    }

                    // The battery is marked installed whatever the level text was, including text
                    // the switch did not recognise.
                    Model.BatteryCheck.HasInstalledDevice = true;
                }

                //// Error body, followed by the recommended remedy if there is one.
                else if (PropertyKeys.PerMainAndAppsDisplayedErrorBodyPropertyKey.Matches(deviceRecord.Component, deviceRecord.GUID) || PropertyKeys.AppsDisplayedErrorBodyPropertyKey.Matches(deviceRecord.Component, deviceRecord.GUID))
                {
                    // Display the description and (recommended remedy) if there is one.
                    var remedyRecord = deviceRecords.FirstOrDefault(d => (PropertyKeys.PerMainAndAppsDisplayedErrorRemedyPropertyKey.Matches(d.Component, d.GUID) || PropertyKeys.AppsDisplayedErrorRemedyPropertyKey.Matches(d.Component, d.GUID)) && !string.IsNullOrEmpty(d.Value));
                    // The reformatter returns null for blank text, so an empty body clears the
                    // description.
                    Model.Status.Description = ReformatPrinterStringForVelmenix(deviceRecord.Value);
                    // The remedy is the first non-empty remedy record anywhere in the batch, not
                    // necessarily next to the body. Example: body "Close cover" and remedy "Press
                    // cut" give "Close cover", a blank line, then "Press cut".
                    if (remedyRecord != null && remedyRecord.Value.Length > 0)
                    {
                        var remedy = ReformatPrinterStringForVelmenix(remedyRecord.Value);
                        Model.Status.Description += Environment.NewLine + Environment.NewLine + remedy;
                    }
                }

                //// Handle error titles that might not have a body.
                else if (PropertyKeys.PerMainAndAppsDisplayedErrorTitlePropertyKey.Matches(deviceRecord.Component, deviceRecord.GUID) || PropertyKeys.AppsDisplayedErrorTitlePropertyKey.Matches(deviceRecord.Component, deviceRecord.GUID))
                {
                    // If there isn't already an error title set for this print status from the driver.
                    if (!errorOrInfo.Equals("Question"))
                    {
                        // A blank title falls back to the localized Ready text. The check only
                        // sees severities processed earlier in the array, so a title record placed
                        // before a "Question" severity record is still applied.
                        Model.Status.Title = string.IsNullOrEmpty(deviceRecord.Value) ? PrinterStatus_Ready : deviceRecord.Value;
                        NotifyFoundPrinterInfoStatus_ErrorWarning(printerStatus);
                    }
                }
                else if (PropertyKeys.FirmwareDriverBatteryChargePercentagePropertyKey.Matches(deviceRecord.Component, deviceRecord.GUID))
                {
                    // Only the upper bound is enforced: 130 is stored as 100, while a negative
                    // number is stored as it is. Unparsable text changes nothing.
                    if (int.TryParse(deviceRecord.Value, out int percentage))
                    {
                        Model.BatteryCheck.Value = percentage;
                        if (Model.BatteryCheck.Value > 100)
                        {
                            Model.BatteryCheck.Value = 100;
                        }

                        Model.BatteryCheck.HasInstalledDevice = true;
                    }
                }
                else if (PropertyKeys.FirmwareDriverBatteryACConnectedPropertyKey.Matches(deviceRecord.Component, deviceRecord.GUID) || deviceRecord.Component.Contains("0024"))
                {
                    // A value that does not parse as a boolean leaves the battery icon type as it
                    // was.
                    if (bool.TryParse(deviceRecord.Value, out bool batteryAcConnected))
                    {
                        if (batteryAcConnected)
                        {
                            Model.BatteryCheck.Type = PrinterInfoCheckType.BatteryCharging;
                        }
                        else
                        {
                            Model.BatteryCheck.Type = PrinterInfoCheckType.Battery;
                        }
                    }
                }
                else if (PropertyKeys.FirmwareDriverSubstratePartNumberPropertyKey.Matches(deviceRecord.Component, deviceRecord.GUID) || deviceRecord.Component.Contains("004D"))
                {
                    // Set before the validity check, so the manual flag follows the part number
                    // even while the supply is invalid. The comparison is on upper-cased text, so
                    // "Manual" also matches.
                    Model.SupplyCheck.IsManualPart = deviceRecord.Value.ToUpperInvariant().Contains(ManualPartTag);

                    // While the supply is invalid the live check stays cleared, and the name goes
                    // only into the cache so a later restore can show it.
                    if (IsSupplyInvalid(deviceRecords))
                    {
                        if (Model.SupplyCheckCache != null)
                        {
                            Model.SupplyCheckCache.DeviceName = deviceRecord.Value;
                            if (deviceRecord.Component.Contains("004D"))
                            {
                                // For "004D" components the raw value is replaced by the name
                                // found in the parts database, which is null when the lookup
                                // fails.
                                Model.SupplyCheckCache.DeviceName = GetPartNameUsingYNumberFromPartsDb(deviceRecord.Value, printerName: "M511");
                                if (Model.RibbonCheckCache != null)
                                {
                                    // The ribbon cache takes the same name because these printers
                                    // report one combined part for both.
                                    Model.RibbonCheckCache.DeviceName = Model.SupplyCheckCache.DeviceName;
                                }
                            }
                        }
                    }
                    else
                    {
                        // A valid supply record marks the supply installed and shows its name
                        // directly.
                        Model.SupplyCheck.HasInstalledDevice = true;
                        Model.SupplyCheck.DeviceName = deviceRecord.Value;
                        if (deviceRecord.Component.Contains("004D"))
                        {
                            Model.SupplyCheck.DeviceName = GetPartNameUsingYNumberFromPartsDb(deviceRecord.Value, printerName: "M511");
                            // For "004D" the ribbon is shown as installed with the supply's name,
                            // mirroring the cache handling above.
                            Model.RibbonCheck.HasInstalledDevice = true;
                            Model.RibbonCheck.DeviceName = Model.SupplyCheck.DeviceName;
                        }
                    }
                }
                else if (PropertyKeys.FirmwareDriverRibbonPartNumberPropertyKey.Matches(deviceRecord.Component, deviceRecord.GUID))
                {
                    // As for supply, the manual flag is updated before validity is checked.
                    Model.RibbonCheck.IsManualPart = deviceRecord.Value.ToUpperInvariant().Contains(ManualPartTag);

                    // An invalid ribbon keeps its live check cleared and stores the name in the
                    // cache only.
                    if (IsRibbonInvalid(deviceRecords))
                    {
                        if (Model.RibbonCheckCache != null)
                        {
                            Model.RibbonCheckCache.DeviceName = deviceRecord.Value;
                        }
                    }
                    else
                    {
                        Model.RibbonCheck.HasInstalledDevice = true;
                        Model.RibbonCheck.DeviceName = deviceRecord.Value;
                    }
                }
                else if (PropertyKeys.FirmwareDriverRibbonRemainingPercentPropertyKey.Matches(deviceRecord.Component, deviceRecord.GUID))
                {
                    if (int.TryParse(deviceRecord.Value, out int percentRemaining))
                    {
                        // An unparsable percentage is ignored; a valid one goes to the cache or to
                        // the live check, depending on the ribbon invalid flag.
                        if (IsRibbonInvalid(deviceRecords))
                        {
                            if (Model.RibbonCheckCache != null)
                            {
                                Model.RibbonCheckCache.Value = percentRemaining;
                            }
                        }
                        else
                        {
                            Model.RibbonCheck.Value = percentRemaining;
                        }
                    }
                }
                else if (PropertyKeys.FirmwareDriverSubstrateRemainingPercentPropertyKey.Matches(deviceRecord.Component, deviceRecord.GUID) || deviceRecord.Component.Contains("0016"))
                {
                    if (int.TryParse(deviceRecord.Value, out int percentRemaining))
                    {
                        if (IsSupplyInvalid(deviceRecords))
                        {
                            if (Model.SupplyCheckCache != null)
                            {
                                Model.SupplyCheckCache.Value = percentRemaining;
                                // For "0016" components one percentage serves both supply and
                                // ribbon, so the ribbon cache receives it too.
                                if (deviceRecord.Component.Contains("0016") && Model.RibbonCheckCache != null)
                                {
                                    Model.RibbonCheckCache.Value = percentRemaining;
                                }
                            }
                        }
                        else
                        {
                            Model.SupplyCheck.Value = percentRemaining;
                            if (deviceRecord.Component.Contains("0016"))
                            {
                                // The live ribbon percentage mirrors the supply percentage for
                                // "0016" components only.
                                Model.RibbonCheck.Value = percentRemaining;
                            }
                        }
                    }
                }
                else if (PropertyKeys.FirmwareDriverSubstrateHeightPropertyKey.Matches(deviceRecord.Component, deviceRecord.GUID))
                {
                    if (double.TryParse(deviceRecord.Value, out double nonTCLabelHeight) || _substrateHeightInInches > -1)
                    {
                        // The height arrives in thousandths of an inch. Example: 1500 is stored as
                        // 1.5 inches and kept across batches for later width formatting.
                        double InchHeight = nonTCLabelHeight / 1000;
                        _substrateHeightInInches = InchHeight;
                    }
                }
                else if (PropertyKeys.FirmwareDriverSubstrateWidthPropertyKey.Matches(deviceRecord.Component, deviceRecord.GUID) || deviceRecord.Component.Contains("0038"))
                {
                    // Both lookups search the whole batch, so the result does not depend on where
                    // the height and continuous records sit relative to this width record.
                    var nonTCLabelDivRecord = deviceRecords.FirstOrDefault(d => PropertyKeys.FirmwareDriverSubstrateHeightPropertyKey.Matches(d.Component, d.GUID));
                    var isSubstrateContinuousRecord = deviceRecords.FirstOrDefault(d => PropertyKeys.FirmwareDriverSubstrateIsContinuousPropertyKey.Matches(d.Component, d.GUID));

                    // The height defaults to 0 and the substrate to not continuous when the
                    // records are absent or unparsable.
                    double nonTCLabelHeight = 0;
                    bool isSubstrateContinuous = false;
                    if (isSubstrateContinuousRecord != null)
                    {
                        bool.TryParse(isSubstrateContinuousRecord.Value, out isSubstrateContinuous);
                    }

                    if (deviceRecord.Component.Contains("0038"))
                    {
                        //check for the continuos flag
                        var notContinuous = deviceRecords.FirstOrDefault(d => d.Component.Contains("0013"));
                        // For "0038" components the "0013" record states the opposite flag.
                        // Example: "True" there makes isSubstrateContinuous false, and "False"
                        // makes it true. An unparsable value keeps the earlier result.
                        var result = false;
                        if (notContinuous != null && bool.TryParse(notContinuous.Value, out result))
                        {
                            isSubstrateContinuous = !result;
                        }
                    }

                    // Continuous substrate shows the width only; non-continuous substrate uses the
                    // width-by-height format. Example: 2000 gives width 2 inches, shown as "2" plus
                    // the continuous abbreviation.
                    if (double.TryParse(deviceRecord.Value, out double nonTCLabelWidth))
                    {
                        // Width is in thousandths of an inch: 2000 becomes 2.
                        var InchWidth = nonTCLabelWidth / 1000;
                        var stringInchWidth = string.Empty;
                        if (isSubstrateContinuous)
                        {
                            if ((ApplicationBase.EnvironmentForSingleton is not null) && ApplicationBase.EnvironmentForSingleton.UnitOfMeasure == "Millimeter")
                            {
                                // In millimeter mode the width is converted with InchesToMM and
                                // followed by the continuous abbreviation.
                                stringInchWidth = string.Format("{0} {1}", InchExtensions.InchesToMM(InchWidth), PrinterStatus_ContinuousPartAbbrevation);
                            }
                            else
                            {
                                stringInchWidth = string.Format("{0} {1}", InchWidth, PrinterStatus_ContinuousPartAbbrevation);
                            }
                        }
                        else if (nonTCLabelDivRecord != null && double.TryParse(nonTCLabelDivRecord.Value, out nonTCLabelHeight) || _substrateHeightInInches > -1)
                        {
                            // Example: width 2000 and a height record of 1000 give "2 x 1"
                            // followed by the inch abbreviation, or converted values followed by
                            // the millimeter abbreviation.
                            var stringInchHeight = nonTCLabelHeight > -1 ? nonTCLabelHeight / 1000 : _substrateHeightInInches;
                            if ((ApplicationBase.EnvironmentForSingleton is not null) && ApplicationBase.EnvironmentForSingleton.UnitOfMeasure == "Millimeter")
                            {
                                stringInchWidth = string.Format("{0} x {1} {2}", InchExtensions.InchesToMM(InchWidth), InchExtensions.InchesToMM(stringInchHeight), PrinterStatus_MillimeterAbbrevation);
                            }
                            else
                            {
                                stringInchWidth = string.Format("{0} x {1} {2}", InchWidth, stringInchHeight, PrinterStatus_InchAbbrevation);
                            }
                        }

                        // If neither format branch ran, the empty string is written, which clears
                        // any dimensions shown before.
                        if (IsSupplyInvalid(deviceRecords))
                        {
                            if (Model.SupplyCheckCache != null)
                            {
                                Model.SupplyCheckCache.PartDimensions = stringInchWidth;
                            }
                        }
                        else
                        {
                            Model.SupplyCheck.PartDimensions = stringInchWidth;
                            // nameof yields "SupplyCheck", and the change is raised on this view
                            // model rather than on Model.
                            RaisePropertyChanged(nameof(Model.SupplyCheck));
                        }
                    }
                }
                else if (PropertyKeys.FirmwareDriverPrintheadOpenErrorPropertyKey.Matches(deviceRecord.Component, deviceRecord.GUID))
                {
                    // fake/simulator printer requires logic if we are going to show a print head open dialog in sim mode.
                    if (!(deviceRecord.Value is null) && string.IsNullOrWhiteSpace(Model.Status.Description) && PrintEngine.Printing.Common.IsSyranexS3700Printer(Model.PrinterName) && bool.TryParse(deviceRecord.Value, out bool printHeadOpen))
                    {
                        // Handled only when the value is present and parses as a boolean, no
                        // status description is shown yet, and the printer name passes
                        // IsSyranexS3700Printer. The title is set before the callback is raised so
                        // the payload carries it.
                        if (printHeadOpen)
                        {
                            Model.Status.Type = PrinterInfoStatusType.Error;
                            Model.Status.Title = PrinterErrorStatus_HeadOpenCover;
                            NotifyFoundPrinterInfoStatus_ErrorWarning(PrinterInfoStatusType.Error);
                        }
                        else
                        {
                            Model.Status.Type = PrinterInfoStatusType.Ready;
                            Model.Status.Title = PrinterStatus_Ready;
                        }
                    }
                }
                else if (PropertyKeys.FirmwareDriverSubstrateIsInvalidPropertyKey.Matches(deviceRecord.Component, deviceRecord.GUID) || deviceRecord.Component.Contains("000A"))
                {
                    // When the supply goes invalid, the live supply values are first copied into
                    // the cache so they can be restored once the supply is valid again.
                    if (IsSupplyInvalid(deviceRecords))
                    {
                        Model.SupplyCheckCache.Value = Model.SupplyCheck.Value;
                        Model.SupplyCheckCache.PartDimensions = Model.SupplyCheck.PartDimensions;
                        Model.SupplyCheckCache.DeviceName = Model.SupplyCheck.DeviceName;
                        Model.SupplyCheckCache.Type = Model.SupplyCheck.Type;

                        // If the supply is invalid, let's set the printer status to error!
                        Model.Status.Type = PrinterInfoStatusType.Error;
                        // Clearing the live check hides the supply in the display while the status
                        // shows Error.
                        Model.SupplyCheck.HasInstalledDevice = false;
                        Model.SupplyCheck.Value = 0;
                        Model.SupplyCheck.PartDimensions = string.Empty;
                        if (deviceRecord.Component.Contains("000A") && bool.TryParse(deviceRecord.Value, out bool invalidMediaReported) && invalidMediaReported)
                        {
                            // The invalid-media title is used only when a "000A" record reports
                            // true; otherwise the existing title is kept.
                            Model.Status.Title = PrinterErrorStatus_InvalidMediaWithAuthenticParts;
                        }
                        // Raised after the title is chosen, so the payload has the final title and
                        // the Error type.
                        NotifyFoundPrinterInfoStatus_ErrorWarning(PrinterInfoStatusType.Error);
                        if (deviceRecord.Component.Contains("000A"))
                        {
                            // A "000A" record invalidates the ribbon together with the supply, so
                            // the ribbon is cached and cleared the same way.
                            Model.RibbonCheckCache.Value = Model.RibbonCheck.Value;
                            Model.RibbonCheckCache.PartDimensions = Model.RibbonCheck.PartDimensions;
                            Model.RibbonCheckCache.DeviceName = Model.RibbonCheck.DeviceName;
                            Model.RibbonCheckCache.Type = Model.RibbonCheck.Type;

                            Model.RibbonCheck.HasInstalledDevice = false;
                            Model.RibbonCheck.Value = 0;
                        }
                    }
                    else
                    {
                        var yNumberRecord = deviceRecords.FirstOrDefault(d => PropertyKeys.FirmwareDriverSubstratePartNumberPropertyKey.Matches(d.Component, d.GUID));
                        // The cache is restored only when this batch has no supply part-number
                        // record; if one is present, that branch sets the live supply directly.
                        if (Model.SupplyCheckCache != null && yNumberRecord == null)
                        {
                            Model.SupplyCheck.HasInstalledDevice = true;
                            Model.SupplyCheck.Value = Model.SupplyCheckCache.Value;
                            Model.SupplyCheck.PartDimensions = Model.SupplyCheckCache.PartDimensions;
                            Model.SupplyCheck.DeviceName = Model.SupplyCheckCache.DeviceName;
                            Model.SupplyCheck.Type = Model.SupplyCheckCache.Type;
                        }

                        if (deviceRecord.Component.Contains("000A"))
                        {
                            var peelerRecord = deviceRecords.FirstOrDefault(d => d.Component.Contains("007D"));
                            // The ribbon is restored from its cache only when no record in the
                            // batch has a "007D" component.
                            if (Model.RibbonCheckCache != null && peelerRecord == null)
                            {
                                Model.RibbonCheck.HasInstalledDevice = true;
                                Model.RibbonCheck.Value = Model.RibbonCheckCache.Value;
                                Model.RibbonCheck.PartDimensions = Model.RibbonCheckCache.PartDimensions;
                                Model.RibbonCheck.DeviceName = Model.RibbonCheckCache.DeviceName;
                                Model.RibbonCheck.Type = Model.RibbonCheckCache.Type;
                            }
                        }
                    }
                }
                else if (PropertyKeys.FirmwareDriverRibbonIsInvalidPropertyKey.Matches(deviceRecord.Component, deviceRecord.GUID))
                {
                    // Same cache-then-clear sequence as for supply, applied to the ribbon alone.
                    if (IsRibbonInvalid(deviceRecords))
                    {
                        Model.RibbonCheckCache.Value = Model.RibbonCheck.Value;
                        Model.RibbonCheckCache.PartDimensions = Model.RibbonCheck.PartDimensions;
                        Model.RibbonCheckCache.DeviceName = Model.RibbonCheck.DeviceName;
                        Model.RibbonCheckCache.Type = Model.RibbonCheck.Type;

                        // If the ribbon is invalid, let's set the printer status to error!
                        Model.Status.Type = PrinterInfoStatusType.Error;
                        Model.RibbonCheck.HasInstalledDevice = false;
                        Model.RibbonCheck.Value = 0;
                        NotifyFoundPrinterInfoStatus_ErrorWarning(PrinterInfoStatusType.Error);
                    }
                    else
                    {
                        // The ribbon cache is restored only when no ribbon part-number record is
                        // in the batch to supply live values itself.
                        var yNumberRecord = deviceRecords.FirstOrDefault(d => PropertyKeys.FirmwareDriverRibbonPartNumberPropertyKey.Matches(d.Component, d.GUID));
                        if (Model.RibbonCheckCache != null && yNumberRecord == null)
                        {
                            Model.RibbonCheck.HasInstalledDevice = true;
                            Model.RibbonCheck.Value = Model.RibbonCheckCache.Value;
                            Model.RibbonCheck.PartDimensions = Model.RibbonCheckCache.PartDimensions;
                            Model.RibbonCheck.DeviceName = Model.RibbonCheckCache.DeviceName;
                            Model.RibbonCheck.Type = Model.RibbonCheckCache.Type;
                        }
                    }
                }
                else if (PropertyKeys.PrintSpoolerExternalJobStatusPropertyKey.Matches(deviceRecord.Component, deviceRecord.GUID))
                {
                    // Jobs are looked up by the record's identifier in the list refreshed at the
                    // start of this method; a record for an unknown job is ignored.
                    var job = _printJobsList.Find(deviceRecord.Identifier());
                    if (job != null)
                    {
                        job.ExternalJobStatus = deviceRecord.Value;
                    }
                }
                else if (PropertyKeys.PrintSpoolerJobCreatorPropertyKey.Matches(deviceRecord.Component, deviceRecord.GUID))
                {
                    var job = _printJobsList.Find(deviceRecord.Identifier());
                    if (job != null)
                    {
                        job.Creator = deviceRecord.Value;
                    }
                }
                else if (PropertyKeys.PrintSpoolerJobExternalIdPropertyKey.Matches(deviceRecord.Component, deviceRecord.GUID))
                {
                    var job = _printJobsList.Find(deviceRecord.Identifier());
                    if (job != null)
                    {
                        job.ExternalId = deviceRecord.Value;
                    }
                }
                else if (PropertyKeys.PrintSpoolerJobIdPropertyKey.Matches(deviceRecord.Component, deviceRecord.GUID))
                {
                    var job = _printJobsList.Find(deviceRecord.Identifier());
                    if (job != null)
                    {
                        // An unparsable job id leaves the previous JobId in place.
                        if (int.TryParse(deviceRecord.Value, out int id))
                        {
                            job.JobId = id;
                        }
                    }
                }
                else if (PropertyKeys.PrintSpoolerJobNamePropertyKey.Matches(deviceRecord.Component, deviceRecord.GUID))
                {
                    var job = _printJobsList.Find(deviceRecord.Identifier());
                    if (job != null)
                    {
                        job.Name = deviceRecord.Value;
                    }
                }
                else if (PropertyKeys.PrintSpoolerJobTimePropertyKey.Matches(deviceRecord.Component, deviceRecord.GUID))
                {
                    var job = _printJobsList.Find(deviceRecord.Identifier());
                    if (job != null)
                    {
                        job.RenderedOn = deviceRecord.Value;
                    }
                }
                else if (PropertyKeys.PrintSpoolerNumberOfPagesPropertyKey.Matches(deviceRecord.Component, deviceRecord.GUID))
                {
                    var job = _printJobsList.Find(deviceRecord.Identifier());
                    if (job != null)
                    {
                        job.NumberOfPages = deviceRecord.Value;
                    }
                }
            }
            // The queue is rebuilt once, after every record has been applied, so each job entry
            // has all the fields from this batch.
            UpdatePrintQueueViewModel();
        }

        /// <summary>
        /// Initializes the offline printer status.
        /// </summary>
        /// <param name="printerName">Name of the printer.</param>
        /// <param name="displayPrinterName">Name of the display printer.</param>
        public void InitializeOfflinePrinterStatus(string printerName, string displayPrinterName = default)
        {
            // Puts the model into the lost-connection state for a printer that has not reported
            // yet, with empty status text.
            Model.PrinterName = printerName;
            // Passing null keeps any display name already set.
            if (!(displayPrinterName is null))
            {
                Model.DisplayPrinterName = displayPrinterName;
            }
            Model.PrinterDriverName = string.Empty;
            PrinterInfoIconNumber = PrinterInfoStatusType.LostConnection;
            Model.Status.Type = PrinterInfoStatusType.LostConnection;
            Model.Status.Title = "";
            Model.Status.Description = "";
            // New check instances discard every earlier value, so no stale reading survives a
            // reinitialisation.
            Model.SupplyCheck = new PrinterInfoCheckModel { Type = PrinterInfoCheckType.Supply };
            Model.BatteryCheck = new PrinterInfoCheckModel { Type = PrinterInfoCheckType.Battery };
            Model.RibbonCheck = new PrinterInfoCheckModel { Type = PrinterInfoCheckType.Ribbon };
            Model.WirelessCheck = new PrinterInfoCheckModel { Type = PrinterInfoCheckType.Wireless };
            // Both caches start empty but typed, ready for the invalid-part branches to write
            // into.
            Model.SupplyCheckCache = new PrinterInfoCheckModel { Type = PrinterInfoCheckType.Supply };
            Model.RibbonCheckCache = new PrinterInfoCheckModel { Type = PrinterInfoCheckType.Ribbon };
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public object Clone()
        {
            // The model is cloned through its own Clone, the icon and OnActivated are copied, and
            // the private fields are set directly. The callback, AnalyticsLocation and
            // QueueTabVisible are not copied, and the clone starts with a new, empty job list.
            return new PrinterInfoViewModel
            {
                Model = (PrinterInfoModel)Model.Clone(),
                PrinterInfoIconNumber = PrinterInfoIconNumber,
                OnActivated = OnActivated,
                _ribbonAvailable = _ribbonAvailable,
                _ribbonRemaining = _ribbonRemaining,
                _substrateAvailable = _substrateAvailable,
                _substrateHeightInInches = _substrateHeightInInches,
                _substrateRemaining = _substrateRemaining,
            };
        }

        /// <summary>
        /// Gives you the status of supply.
        /// </summary>
        /// <param name="deviceRecords">List of device records.</param>
        /// <returns>True/False</returns>
        private bool IsSupplyInvalid(DeviceRecord[] deviceRecords)
        {
            // The dedicated substrate-invalid key takes priority when present; only when it is
            // absent does the search fall back to a "000A" component.
            var supplyInvalidRecord = deviceRecords.FirstOrDefault(d => PropertyKeys.FirmwareDriverSubstrateIsInvalidPropertyKey.Matches(d.Component, d.GUID));
            bool supplyInvalid = false;
            if (supplyInvalidRecord != null)
            {
                bool.TryParse(supplyInvalidRecord.Value, out supplyInvalid);
            }
            else
            {
                // Some printer (K400) don't support that key, let's check the error for subString = 000A
                supplyInvalidRecord = deviceRecords.FirstOrDefault(d => d.Component.Contains("000A"));
                // Without either record, or with a value that does not parse, the supply counts as
                // valid.
                if (supplyInvalidRecord != null)
                {
                    bool.TryParse(supplyInvalidRecord.Value, out supplyInvalid);
                }
            }

            // Example: a key record with "True" gives true; a key record with "yes" gives false,
            // since bool.TryParse accepts only true or false text.
            return supplyInvalid;
        }

        /// <summary>
        /// Gives you the status of ribbon.
        /// </summary>
        /// <param name="deviceRecords">List of device records.</param>
        /// <returns>True/False</returns>
        private bool IsRibbonInvalid(DeviceRecord[] deviceRecords)
        {
            // The ribbon check has no fallback record: without the ribbon-invalid key the ribbon
            // counts as valid.
            var ribbonInvalidRecord = deviceRecords.FirstOrDefault(d => PropertyKeys.FirmwareDriverRibbonIsInvalidPropertyKey.Matches(d.Component, d.GUID));
            bool ribbonInvalid = false;
            if (ribbonInvalidRecord != null)
            {
                bool.TryParse(ribbonInvalidRecord.Value, out ribbonInvalid);
            }

            return ribbonInvalid;
        }

        /// <summary>
        /// Updates the print queue view model.
        /// </summary>
        private void UpdatePrintQueueViewModel()
        {
            // Nothing is cleared when there is no job collection, so the last queue shown stays
            // visible.
            if (_printJobsList is null || _printJobsList.PrintJobs is null)
            {
                return;
            }

            // The list is cleared and rebuilt in full each time, so removed jobs disappear and
            // nothing is duplicated.
            Model.JobList.Clear();
            foreach (var childItem in _printJobsList.PrintJobs)
            {
                var printJob = childItem.Value;
                // Completed jobs and null entries are left out of the queue.
                if (printJob != null && printJob.ExternalJobStatusAsPrintJobStatus != PrintJobStatus.Completed)
                {
                    // A job without a page count is shown as one label, and one without a render
                    // time is stamped with the current time.
                    var model = new PrinterInfoJobsModel
                    {
                        Name = printJob.Name,
                        NumberOfLabels = printJob.NumberrOfPagesAsInteger ?? 1,
                        Owner = printJob.Creator,
                        Status = MapPrinterStatusToLocalizedString(printJob.ExternalJobStatusAsPrintJobStatus),
                        Submitted = printJob.RenderedOnAsDateTime ?? DateTime.Now
                    };
                    Model.JobList.Add(model);
                }
            }

            // The notification for the sorted list is raised on the model, where JobListSorted is
            // defined.
            Model.RaisePropertyChanged(nameof(Model.JobListSorted));
        }

        /// <summary>
        /// Maps the printer status to localized string.
        /// </summary>
        /// <param name="printJobStatus">The print job status.</param>
        /// <returns>The localized printer string</returns>
        private string MapPrinterStatusToLocalizedString(PrintJobStatus printJobStatus)
        {
            // Only Completed and Printing have localized text; every other status shows as an
            // empty string.
            switch (printJobStatus)
            {
                case PrintJobStatus.Completed:
                    return PrintQueueStatus_Completed;
                case PrintJobStatus.Printing:
                    return PrintQueueStatus_Printing;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Gets the name of the part name using y number from parts database.
        /// </summary>
        /// <param name="yNumber">The y number.</param>
        /// <param name="printerName">Name of the printer.</param>
        /// <returns>The part name if found or else returns null</returns>
        private string GetPartNameUsingYNumberFromPartsDb(string yNumber, string printerName)
        {
            // Returns null when the service locator has no parts database.
            PartsDatabase partsDatabase = BWServiceLocator.Current.GetPartsDatabase();
            if (partsDatabase is null)
            {
                return null;
            }

            // The lookup uses both the part number and the printer name; no match gives null.
            var part = partsDatabase.GetLabelPartByYNumberAndPrinterName(yNumber, printerName);
            if (part is null)
            {
                return null;
            }

            // Returns null if the part has no related part whose number contains the given one.
            return part.RelatedParts.FirstOrDefault(x => x.YNumber.Contains(yNumber))?.PartName;
        }

        /// <summary>
        /// Reformats the printer string for VELMENIX.
        /// </summary>
        /// <param name="printerString">The printer string.</param>
        /// <returns>The reformatted printer string</returns>
        private string ReformatPrinterStringForVelmenix(string printerString)
        {
            // Blank or whitespace input returns null, so callers that assign the result may store
            // null.
            if (!string.IsNullOrWhiteSpace(printerString))
            {
                // The longer escape forms are replaced before the shorter ones. If the backslash-n
                // form ran first on the doubled CR-LF form, removing backslashes afterward would
                // leave a stray "r" in front of the line break. Example: text with a literal
                // backslash-n between "Open" and "Close" becomes two lines, and any remaining
                // backslash is removed.
                string result = printerString.Replace(@"\\r\\n", Environment.NewLine).Replace(@"\\n", Environment.NewLine).Replace(@"\n", Environment.NewLine).Replace(@"\", "");
                // Only one trailing blank-line pair is removed. The check looks for CR-LF pairs,
                // which match Environment.NewLine on Windows.
                if (result.EndsWith("\r\n\r\n"))
                {
                    result = Link360.Common.StringExtensions.ReplaceLastOccurence(result, "\r\n\r\n", "");
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Notify the event subscribers so that event can do the required action.
        /// </summary>
        /// <param name="statusType">Type of the status.</param>
        private void NotifyFoundPrinterInfoStatus_ErrorWarning(PrinterInfoStatusType statusType)
        {
            // call the event if its not null
            if (OnPrinterStatusErrorOrWarningFound is null)
            {
                // With no subscriber there is nothing to notify, so the call returns without
                // building a payload.
                return;
            }

            // Ready, LostConnection and any other status do not raise the callback.
            if (statusType is PrinterInfoStatusType.Error || statusType is PrinterInfoStatusType.Warning)
            {
                // The payload reads StatusType from Model.Status.Type, not from the argument, so
                // it reflects whatever type the model holds at the time of the call.
                var printerStatusData = new PrinterInfoStatusAnalyticsData
                {
                    PrinterName = Model.PrinterName,
                    StatusTitle = Model.Status.Title,
                    StatusType = Model.Status.Type
                };

                // The callback runs synchronously inside the mapping loop, before the remaining
                // records are processed.
                OnPrinterStatusErrorOrWarningFound(printerStatusData);
            }
        }
    }
}
