/*
 * Refreshes the print control when a label design is loaded or changed. UpdateControl works on a
 * copy of the design and swaps in cloned counter data schemes. It then derives the tape colour,
 * lower-print-head, side, range and cut options, sets up the ink and supply panels, and enables or
 * disables the print and advanced-settings buttons for the selected printer. Next it checks
 * whether the printer can store jobs and, when analytics are on and the printer qualifies, awaits
 * a printer-analytics upload. Monitoring-engine callbacks drop records from other connection
 * requests and cache ribbon readings and a job-complete flag in fields for later use.
 */
using PrintEngine.Printing.Direct;
using PrintEngine.BarcodeLibrary;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Logic;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using TORVOVO.Common;
using TORVOVO.Common.Components.Controls;
using TORVOVO.Common.Components.Extensions;
using TORVOVO.Common.Components.Helpers;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.Services;
using TORVOVO.MEF.Contracts;
using TORVOVO.Presentation;
using TORVOVO.Presentation.Helpers;
using PrintEngine.Printing;
using PrintEngine;
using PrintEngine.Common.Extensions;
using PrintEngine.Common.Framework;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using static System.String;
using PrintEngine.Common;
using PrintEngine.UDF.DataAdapters;
using PrintEngine.UDF;
using PrintEngine.PrinterSpecificInfo;
using PrintEngine.PrinterServices;
using System.Threading;
using Xceed.Wpf.Toolkit;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;
using static TORVOVO.Common.Components.Extensions.LabelDesignExtensions;
using log4net;

namespace TORVOVO.Common.Components;

public partial class PrintControl : INotifyPropertyChanged, IDataErrorInfo
{
        /// <summary>
        /// Async void, so callers cannot await it. The work before the analytics await runs on the
        /// caller's thread, and an exception escaping outside the try block at the end is raised on
        /// the synchronization context rather than returned. isFromEvent true skips the queued
        /// supply refresh and the overlay hide.
        /// </summary>
        private async void UpdateControl(LabelDesignFile labelFile, PrintOptions printOptions, PrintEngine.UDF.Region printRegion,
            int printableLabelsCount, List<int> selectedLabelsList, bool isFromEvent = false)
        {
            // A missing design or missing options leaves every property as it was, so the control
            // keeps showing the previous design.
            if (labelFile == null || labelFile.UDFDesign == null || printOptions == null)
                return;

            // Marks the refresh as in progress; the flag is reset to false as the method's final
            // step.
            IsUpdatingPrintControl = true;
            if (PrintersListLoadingOverlay == null)
                ShowPrinterListLoadingOverlay();

            FilePath = labelFile.FilePath;
            PrintOptions = printOptions;
            // A design without part info falls back to the enum's default colour type, which later
            // feeds the colour-set and cut decisions.
            ColorType = labelFile.PartInfo == null ? default : labelFile.PartInfo.ColorType;
            PrintableLabelsCount = printableLabelsCount;
            // A null selection becomes an empty list so that SelectedLabelsList.Count further down
            // never dereferences null.
            SelectedLabelsList = selectedLabelsList ?? new List<int>();

            // Runs on the caller's design before it is cloned below, so any rotation flags set
            // here are on the object that Clone(true) copies from.
            if (printOptions.LabelPartInfo.OutputOrientation == PrintEngine.LabelPartsDB.LabelOutputOrientation.Landscape)
                DetermineLandscapeSequenceRotationOverrides(labelFile.UDFDesign);

            // From here on, scheme changes go to this working copy, and labelFile.UDFDesign is
            // left as the source the counter schemes are read from.
            UDFDesign = labelFile.UDFDesign.Clone(true) as PrintEngine.UDF.Design;
            CounterHistoryManager.SelectedLabels.ClearSelectedLabels();

            // The selection of the previous design doesn't apply anymore
            if (PrintOptions.LabelsToPrint == PrintEngine.Printing.LabelsToPrint.Selected)
            {
                // The reset is sent to whichever child control is in use: landscape if either the
                // tape output or the control itself is landscape, otherwise portrait.
                if (PrintOptions.LabelPartInfo.OutputOrientation == PrintEngine.LabelPartsDB.LabelOutputOrientation.Landscape ||
                    ControlOrientation == PrintControlOrientation.Landscape)
                    printControlLandscape.labelsToPrintControl.SetLabelsToPrintSelection(PrintEngine.Printing.LabelsToPrint.All);
                else
                    printControlPortrait.labelsToPrintControl.SetLabelsToPrintSelection(PrintEngine.Printing.LabelsToPrint.All);
            }

            GeneratePrintRanges_Ranges();

            if (PrintOptions.LabelPartInfo != null)
            {
                // Every link is null-conditional, so a missing service, parts database or part
                // leaves the existing FamilyInfo untouched.
                var labelPart = _printerServices?.PartsDB?.GetLabelPartById(PrintOptions.LabelPartInfo.Id);
                if (labelPart != null)
                    PrintOptions.LabelPartInfo.FamilyInfo = labelPart.FamilyInfo;
            }

            // Collation is forced on each refresh, whatever the incoming options held.
            PrintOptions.CopiesToPrint = PrintEngine.Printing.CopiesToPrint.Collated;
            PrintOptions.HasCounter = IsLabelContainsACounterScheme(labelFile);
            // True as soon as more than one label is printable; for example, 3 printable labels
            // gives true and 1 gives false.
            PrintOptions.IsCounterInMultipleLabels = printableLabelsCount > 1;

            // Counter schemes are not rebuilt when only selected labels are printed. The test
            // reads the parameter's LabelsToPrint, not the property's.
            if (PrintOptions.HasCounter && printOptions.LabelsToPrint != PrintEngine.Printing.LabelsToPrint.Selected)
            {
                var counterSchemes = CounterPrintingHelper.GetCounterSchemes(labelFile);
                // The helper gets its own cloned list, so its counter state is kept apart from the
                // schemes added to the working design below.
                _counterHelper.CounterSchemes = CounterPrintingHelper.CloneCounterSchemeList(counterSchemes);
                foreach (UdfDataScheme counterScheme in counterSchemes)
                {
                    // This is tested per scheme, but the condition depends only on the file. A
                    // template with a serialized counter adapter therefore writes a counter file
                    // to disk for every counter scheme.
                    if (labelFile.IsTemplate &&
                        labelFile.UDFDesign.GetDataSchemes(s => s.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId).Any())
                    {
                        _counterInTemplateXML = new CounterInTemplateXML(counterScheme);
                        string counterPath = CounterInTemplateXML.BuildCounterPath(counterScheme.SchemeId);
                        CounterInTemplateXML.SaveToDisk(counterPath);
                    }

                    // Removing by SchemeId before adding the clone replaces the scheme in place
                    // rather than leaving two schemes with the same id.
                    UDFDesign.RemoveDataScheme(counterScheme.SchemeId);
                    UDFDesign.AddDataScheme(counterScheme.Clone());
                }

                foreach (UdfDataScheme scheme in CounterPrintingHelper.GetNonCounterSchemes(labelFile))
                    UDFDesign.AddDataScheme(scheme.Clone());
            }

            LabelPartTape = PrintOptions.LabelPartInfo;
            // White tape is used when no driver name is known or when the driver matches one of
            // the two named models. Otherwise the print region's back colour is used, and a null
            // region gives a null tape colour.
            if (PrintEngine.Printing.Common.IsSyranexJ7300Printer(_selectedPrinter?.DriverName) ||
                PrintEngine.Printing.Common.IsSyranexM811JPrinter(_selectedPrinter?.DriverName) ||
                string.IsNullOrEmpty(_selectedPrinter?.DriverName))
            {
                LabelPartTapeColor = _printerServices?.GetTapeColorFromColor(Colors.White);
            }
            else
            {
                LabelPartTapeColor = printRegion != null ? _printerServices?.GetTapeColorFromColor(printRegion.BackColor) : null;
            }

            // Counted on the working copy, after the counter schemes have been swapped in.
            _numberOfLabels = CounterPrintingHelper.GetNumberOfLabels(UDFDesign);

            CheckBox lowerPrintHeadCheckBox;
            // The orientation of the tape part picks which child control's checkbox mirrors the
            // saved setting.
            if (LabelPartTape.OutputOrientation == PrintEngine.LabelPartsDB.LabelOutputOrientation.Landscape)
                lowerPrintHeadCheckBox = printControlLandscape.LowerPrintHeadDisabled;
            else
                lowerPrintHeadCheckBox = printControlPortrait.LowerPrintHeadDisabled;

            // The checkbox and PrintOptions.IsLowerPrintHeadDisabled are always set together from
            // the saved setting, so the UI and the options cannot disagree after a refresh.
            if (_commonSettings.LowerPrintHeadCheckboxChecked)
            {
                lowerPrintHeadCheckBox.IsChecked = true;
                PrintOptions.IsLowerPrintHeadDisabled = true;
            }
            else
            {
                lowerPrintHeadCheckBox.IsChecked = false;
                PrintOptions.IsLowerPrintHeadDisabled = false;
            }

            // The cultures are captured here so that the work queued below runs the supply
            // processing with the same culture as the current thread.
            var dispatcherCurrentCulture = CultureInfo.CurrentCulture;
            var dispatcherCurrentUICulture = CultureInfo.CurrentUICulture;
            if (!isFromEvent)
            {
                // Blocks the calling thread for 250 ms before the supply work is queued.
                Thread.Sleep(250);
                // Queued on the current thread's dispatcher at ContextIdle priority, so it runs
                // only after higher-priority dispatcher work such as layout and input has been
                // handled.
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    Dispatcher.Thread.CurrentCulture = dispatcherCurrentCulture;
                    Dispatcher.Thread.CurrentUICulture = dispatcherCurrentUICulture;
                    ProcessInstalledPrinterSupply();
                    HidePrinterListLoadingOverlay();
                }), DispatcherPriority.ContextIdle);
            }

            CheckIfSupplySaverAvailable(false);
            RestorePrintControlPrintRange();

            if (_selectedPrinter != null && _selectedPrinter.DriverName != null)
            {
                // Only printers that pass one of these driver-name family checks and have a
                // double-sided part take the side combination from the saved settings.
                if (PrintEngine.Printing.Common.IsBBP72FamilyPrinter(_selectedPrinter.DriverName) ||
                    PrintEngine.Printing.Common.IsBradyi5300Printer(_selectedPrinter.DriverName) ||
                    PrintEngine.Printing.Common.IsBradyi3311Printer(_selectedPrinter.DriverName) ||
                    PrintEngine.Printing.Common.IsBradyi4311Printer(_selectedPrinter.DriverName) ||
                    PrintEngine.Printing.Common.IsBradyi5311Printer(_selectedPrinter.DriverName) ||
                    PrintEngine.Printing.Common.IsBradyi7500Printer(_selectedPrinter.DriverName))
                {
                    if (PrintOptions.LabelPartInfo.IsDoubleSided)
                        SelectedSideToPrintCombination = _commonSettings.SideToPrintCombination;
                }
            }

            SetSelectedSideToPrintCombination();
            GeneratePrintRanges();

            // The Guid constructor throws FormatException if AlternateColorId is not in a GUID
            // format, and that exception is outside any try block.
            if (LabelDesignFile != null && PrintEngine.Renderers.AlternateColorHelper.UseAlternateColorSet(ColorType, LabelDesignFile.AlternateColorId))
                PrintOptions.AlternateColorSetId = new Guid(LabelDesignFile.AlternateColorId);

            // With no selected printer, the ink cartridge control is configured for the driver
            // name stored in the design file.
            SetupInkCartridgeControl(SelectedPrinter == null ? LabelDesignFile.PrinterDriverName : SelectedPrinter.DriverName,
                ColorType, PrintOptions.AlternateColorSetId);

            // Printing the selection is possible only when at least one label was selected.
            PrintSelectionEnabled = SelectedLabelsList.Count > 0;
            if (PrintableLabelsCount > 1)
                LabelsToPrintControlVisibility = Visibility.Visible;
            else
                LabelsToPrintControlVisibility = Visibility.Collapsed;

            // A counter forces the labels-to-print control to be visible even for a single
            // printable label, and the print range is rebuilt from the counter's label count.
            if (PrintOptions.HasCounter)
            {
                LabelsToPrintControlVisibility = Visibility.Visible;
                SetPrintRangeBasedInCounterLabelNumber(CounterNumberOfLabels);
                // Runs again, this time on the working copy, whose counter schemes were replaced
                // above and so have not yet been checked for rotation overrides.
                if (printOptions.LabelPartInfo.OutputOrientation == PrintEngine.LabelPartsDB.LabelOutputOrientation.Landscape)
                    DetermineLandscapeSequenceRotationOverrides(UDFDesign);
            }

            RefreshPreview();

            // For colour or cut designs, the end-of-job cut is reset to its default unless the
            // printer passes the enhanced-colour inkjet check.
            if (ColorType == PrintEngine.Common.ColorType.MultiColor || ColorType == PrintEngine.Common.ColorType.FullColor ||
                LabelDesignExtensions.HasAnyCutEntities(LabelDesignFile.UDFDesign))
            {
                if (!PrintEngine.Printing.Common.IsEnhancedColorFeatureInkjetPrinter(_selectedPrinter?.DriverName))
                    PrintOptions.EndOfJobCutOption = default;
            }

            // An empty printer id counts as no printer. It disables printing and raises the
            // printer error flag that the two notified properties below read.
            if (SelectedPrinter == null || SelectedPrinter.PrinterId == Guid.Empty)
            {
                printButton.IsEnabled = false;
                _hasPrinterSelectionError = true;
            }
            else
            {
                printButton.IsEnabled = true;
                _hasPrinterSelectionError = false;
            }
            NotifyPropertyChanged(nameof(PrinterLevelErrorVisibility));
            NotifyPropertyChanged(nameof(PrinterLevelErrorMessage));

            UpdatePrinterInfoButtonVisibility(SelectedPrinter);
            AutoDiscoveredPrinterInfoVisibility = GetAutoDiscoveredPrinterInfoVisibility();

            // Without a printer, everything after this point is skipped, including the supply,
            // tiling, analytics and persisted-options steps.
            if (SelectedPrinter is null)
            {
                advancedSettingsButton.IsEnabled = false;
                printButton.IsEnabled = false;
                return;
            }

            // For these two fixed printer ids, advanced settings are disabled and the rest of the
            // refresh is skipped.
            if (SelectedPrinter.PrinterId == PrintEngine.Common.Framework.Constants.WraptorPrinterID || SelectedPrinter.PrinterId == PrintEngine.Common.Framework.Constants.WraptorA6500PrinterID)
            {
                advancedSettingsButton.IsEnabled = false;
                return;
            }

            var isWraptor = false;
            if (SelectedPrinter.DriverName != null)
                isWraptor = PrintEngine.Printing.Common.IsWraptorPrinter(SelectedPrinter.DriverName);

            // If Tiling(_printOptions.Tiling) or PrintToMarkingAgent (_selectedPrinter.IsPDFPrinter) we don't need to show the supply monitor.
            if (PrintOptions.Tiling || (SelectedPrinter != null && !SelectedPrinter.IsDirectPrinter))
            {
                SupplySaverControlVisibility = Visibility.Collapsed;
            }
            else
            {
                if (isWraptor)
                    SupplySaverControlVisibility = Visibility.Collapsed;
                else
                    SupplySaverControlVisibility = Visibility.Visible;
            }

            // Display an error if tiling on a printer that isn't a direct printer.
            if (SelectedPrinter != null && !SelectedPrinter.IsDirectPrinter && PrintOptions.Tiling &&
                !string.IsNullOrEmpty(SelectedPrinter.PrinterName))
            {
                TilingErrorVisibility = Visibility.Visible;
            }
            else
            {
                TilingErrorVisibility = Visibility.Collapsed;
            }

            // Both id and name must match, because one printer id can appear under several names.
            // PMA-group entries are never chosen.
            var selectedPrinterInfo = PrintersSource.PrintersList
                .Where(x => x.PrinterGroupId != PrinterComboBoxGroup.PMA) //Exclude PMA
                .FirstOrDefault(x => x.PrinterId == SelectedPrinter?.PrinterId &&
                                        x.PrinterName == SelectedPrinter?.PrinterName);

            // Because && binds tighter than ||, the button is enabled whenever the printer id is
            // not the print-to-file id. Otherwise it is enabled when a matching non-PMA entry
            // exists whose id is neither of the two excluded ids.
            advancedSettingsButton.IsEnabled = selectedPrinterInfo != null && selectedPrinterInfo.PrinterId
                != PrintEngine.Common.Framework.Constants.WraptorPrinterID && selectedPrinterInfo.PrinterId != PrintEngine.Common.Framework.Constants.WraptorA6500PrinterID ||
                SelectedPrinter?.PrinterId != TORVOVO.Presentation.PrinterComboBoxModel.PRINTTOFILE_GUID;

            // Determine whether user post or print operation is required, and update UO based on that
            DetermineMirrorLabelWarning(LabelPartTape);
            ExtendedPrintOptions.GetAdvancedSettingsPrintOptions(SelectedPrinter, _printerServices, PrintOptions, false, false);
            ExtendedPrintOptions.SetUserPostPrintOperation(selectedPrinterInfo, PrintOptions);
            // True when any region has at least one label content with RfidData set.
            PrintOptions.HasRfidOperations = LabelDesignFile.UDFDesign.Regions.Any(r => r.LabelContents.Any(lc => lc.RfidData != null));

            /*GS1 Logic - Printer On Check*/
            IsGS1BarcodeErrorVisible = LabelContainsSmallGS1Barcode();
            // Resets the first-instance flag on each refresh that gets this far.
            _isPrinterSettingsDialogFirstInstance = true;

            // Can the printer keep the job in the queue?
            var printerTypeInfo = CustomLocatorExtension.GetPartsDatabase(BWServiceLocator.Current).GetPrinterTypeInfoByName(SelectedPrinter?.DriverName);
            string printerFirmware = null;
            if (printerTypeInfo != null)
            {
                try
                {
                    // A BiDi source that throws NotImplementedException is treated the same as
                    // unknown firmware.
                    printerFirmware = BiDiInfo?.FirmwareVersion;
                }
                catch (NotImplementedException)
                {
                    printerFirmware = null;
                }

                CanStorePrintJob = PrinterSpecificInfoDataBase.Instance.CanStoreAndPrintJob(printerTypeInfo.Name, printerFirmware);
                // For one model, storing jobs is switched off whenever end-of-job cutting is not
                // allowed.
                PrintOptions.AllowEndOfJob = CanJ7300CutEndOfJob(PrintOptions);
                if (PrintOptions.AllowEndOfJob == false && PrintEngine.Printing.Common.IsSyranexJ7300Printer(SelectedPrinter.DriverName))
                {
                    CanStorePrintJob = false;
                }
                // The saved preference applies only when storing is possible and settings exist;
                // otherwise storing is turned off.
                StorePrintJobOnPrinter = _commonSettings is not null && CanStorePrintJob ? _commonSettings.StorePrintJobOnPrinter : false;
            }

            // Failures in the analytics path are logged instead of escaping the async void method.
            // Because the persisted-options assignment is inside the same block, an exception
            // before it also skips that assignment.
            try
            {
                bool isPrinterAnalyticsCapable = IsPrinterAnalyticsCapable(SelectedPrinter, printerFirmware, out var printerNameToUse);
                _logger.Debug($"Printer Analytics - testing enable boolean (from user settings): {_analyticsService.IsAnalyticsEnabled}, " +
                    $"and is printer capable boolean (minimum firmware compare): {isPrinterAnalyticsCapable})");

                if (_analyticsService.IsAnalyticsEnabled && isPrinterAnalyticsCapable)
                {
                    _logger.Debug("Printer Analytics - beginning process...");

                    // The serial number is empty when no BiDi info is available; the upload is
                    // still attempted.
                    string printerSerial = BiDiInfo != null ? BiDiInfo.SerialNumber : Empty;

                    var licenseId = ReportLicenseNumber();
                    _logger.Debug($"Printer Analytics - license id: {licenseId}, printer serial: {printerSerial}.");

                    TORVOVO.Common.Components.Controls.PrintControl.PrinterAnalytics pa = new TORVOVO.Common.Components.Controls.PrintControl.PrinterAnalytics(
                        _commonSettings,
                        _printerServices,
                        _analyticsService.GetClientId(),
                        licenseId,
                        printerNameToUse,
                        SelectedPrinter.PrinterFriendlyName,
                        printerSerial,
                        SelectedPrinter.DriverName);

                    // Rereads appSettings from the configuration file, so a base URL edited while
                    // the application runs is picked up.
                    ConfigurationManager.RefreshSection("appSettings");
                    var uploadBaseUrl = ConfigurationManager.AppSettings["PrinterAnalyticsFileUploadBaseUrl"];
                    // The refresh finishes only after the upload task completes, and
                    // IsUpdatingPrintControl stays true until then.
                    await pa.GetPrinterAnalyticsUploadedAsync(uploadBaseUrl, _logger).ConfigureAwait(false);
                }

                // The options built above are stored on the design file, replacing whatever
                // options it held before.
                LabelDesignFile.PersistedPrintOptions = PrintOptions;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            IsUpdatingPrintControl = false;
        }

        /// <summary>
        /// Returns false in only one case. The printer must pass the first driver-name check, be
        /// non-direct and use continuous stock. Its printable contents must differ in override
        /// length, there must be more than one printable label, and the driver version must be at
        /// or below _unsupportedJ7300DriverVersion.
        /// </summary>
        private bool CanJ7300CutEndOfJob(PrintOptions printOptions)
        {
            if (PrintEngine.Printing.Common.IsSyranexJ7300Printer(SelectedPrinter.DriverName) &&
                SelectedPrinter.IsDirectPrinter == false &&
                printOptions.LabelPartInfo.IsContinuous == true)
            {
                // If any regions in printregion contain a entity with a override label length that does not match the other
                var labelContent = PrintRegion.LabelContents;
                // The reference length comes from the first content whether or not that content is
                // printable.
                var firstLength = labelContent.FirstOrDefault()?.OverrideLabelLength;
                // labeltextmap excludes non printable entities and we want to know if there is an override length
                // if any override length is set we cannot set the cut per label
                bool regionOverrideLengthDoesntMatchOthers = labelContent == null
                    ? true
                    : !labelContent.Any(x => x.ContainsPrintableEntities() && x.OverrideLabelLength != firstLength);
                bool isMultiLabel = labelContent.GetPrintableLabelQty() > 1;
                // Check the driver for the known bad firmware which only supports Cut on End of job
                var driverVersion = WinSpoolHelper.GetDriverVersion(SelectedPrinter?.DriverName);
                // For example, two printable labels with override lengths 50 and 60 and a driver
                // version equal to the unsupported one give false, so cutting is left only for the
                // end of the job.
                if (regionOverrideLengthDoesntMatchOthers == false && isMultiLabel == true && driverVersion.CompareTo(_unsupportedJ7300DriverVersion) <= 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// printerNameToUse is always assigned, as Empty, and gets the discovered name only when
        /// the discovered context is analytics capable.
        /// </summary>
        private bool IsPrinterAnalyticsCapable(TORVOVO.Presentation.PrinterComboBoxModel printer, string printerFirmware, out string printerNameToUse)
        {
            printerNameToUse = Empty;

            // No installed-printer service, or no discovered names, ends in false.
            var installedPrinterNames = _printerServices.InstalledPrinters?.GetDiscoveredPrinterNamesWithContext();

            if(installedPrinterNames is not null)
            {
                var isDirectPrinter = installedPrinterNames.FirstOrDefault(x => x.PrinterName == printer.PrinterName);
                // The entry is matched by printer name only. A missing entry or a context of
                // another type gives null here.
                var printerData = isDirectPrinter?.Context as PrintersDiscovery.DirectPrinterData;

                if(printerData is not null)
                {
                    if (printerData.IsAnalyticsCapable)
                    {
                        printerNameToUse = isDirectPrinter.PrinterName;

                        // One model also needs its firmware version to be at least the minimum
                        // upload version; every other analytics-capable direct printer qualifies
                        // without a version check.
                        if(PrintEngine.Printing.Common.IsSyranexM611Printer(printer.DriverName))
                        {
                            if (string.IsNullOrWhiteSpace(printerFirmware) == false)
                            {
                                try
                                {
                                    var printerVersion = new Version(printerFirmware);
                                    var minimumVersion = new Version(printerData.MinimumVersionCanUpload);

                                    // For example, firmware "2.1.0" against minimum "2.0.5"
                                    // compares as greater, so the result is true. Firmware "1.9"
                                    // gives false.
                                    if (printerVersion.CompareTo(minimumVersion) >= 0)
                                    {
                                        return true;
                                    }
                                }
                                catch
                                {
                                    // A version string that cannot be parsed, or a null minimum,
                                    // is logged and the method then returns false.
                                    _logger.Error($"Printer Analytics - testing 'is printer capable' boolean (minimum firmware compare), version value cannot be parsed, current: {printerFirmware}, minimum: {printerData.MinimumVersionCanUpload})");
                                }
                            }
                        }
                        else
                        {
                            return true;                            
                        }
                    }
                }
                else if(printer.IsDirectPrinter == false) // only j7300 printers
                {
                    // For a non-direct printer without direct data, the J7300 case still returns
                    // false, the same result as the fall-through below.
                    if (PrintEngine.Printing.Common.IsSyranexJ7300Printer(printer.DriverName))
                    {
                        var status = printer.Status;
                        return false;
                    }
                }
            }          

            return false;
        }

        /// <summary>
        ///     Determines whether the design file contains a counter scheme.
        /// </summary>
        private bool IsLabelContainsACounterScheme(LabelDesignFile labelFile)
        {
            // Raises the change notification for CounterNumberOfLabels as a side effect, so any
            // binding rereads the counter label count whenever the counter check runs.
            bool isContainCounter = CounterPrintingHelper.IsDesignCountainsACounterScheme(labelFile.UDFDesign, false);
            NotifyPropertyChanged(nameof(CounterNumberOfLabels));

            return isContainCounter;
        }

        private void SetUpPrintProcessorCompletedOperation(IPrintProcessor printProcessor, PrintOptions options)
        {
            // Unsubscribing first keeps the handler attached at most once per processor across
            // repeated calls. It is attached when a counter is printed and this is not a reprint,
            // or whenever the driver name identifies a J7300.
            printProcessor.PrintCompleted -= PrintProcessorPrintCompleted;
            if (PrintOptions.HasCounter && IsReprintingCounterLabels == false || PrintEngine.Printing.Common.IsSyranexJ7300Printer(SelectedPrinter.DriverName))
            {
                printProcessor.PrintCompleted += PrintProcessorPrintCompleted;
            }
        }

        /// <summary>
        /// The landscape overrides are only ever set to true here and never reset, so a flag set on
        /// an earlier pass stays set.
        /// </summary>
        private void DetermineLandscapeSequenceRotationOverrides(PrintEngine.UDF.Design design)
        {
            // Only check the landscape mode to see if it needs rotate 180 due to sequence
            foreach (var region in design.Regions)
            {
                // Entities are picked by comparing their type id, as a string, against the fixed
                // id, ignoring case, and then cast to RichTextEntity.
                IEnumerable<RichTextEntity> richTextEntities = region.LabelEntities
                    .Where(ent => ent.TypeId.ToString().Equals("CFBE4EB0-037B-11DE-8C30-0800200C9A66",
                    StringComparison.InvariantCultureIgnoreCase))
                    .Select(ent => ent as RichTextEntity);

                // This covers serialized and serialized-counter data schemes. The result depends
                // only on the design, so it is the same for every region.
                IEnumerable<UdfDataScheme> usedDataSchemes = design
                   .GetDataSchemes(s => s.DataAdapter.TypeId == DataBindingConstants.SerializedDataAdapterTypeId ||
                       s.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId);

                if (richTextEntities.Any() && usedDataSchemes.Any())
                {
                    // Keeps only data-bound rich text whose DataSchemeId matches one of those
                    // schemes' SchemeId.
                    var rotationOverrideRequiredEntities = richTextEntities
                        .Join(usedDataSchemes, rte => rte.DataSchemeId, scheme => scheme.SchemeId, (rte, scheme) => new { rte, scheme })
                        .Where(a => a.rte.IsDataBound)
                        .Select(a => a.rte)
                        .ToList();

                    foreach (RichTextEntity entity in rotationOverrideRequiredEntities)
                    {
                        // Rotations other than 0 and 180 are flagged. For example, 90 or 270 sets
                        // the override, while 180 leaves the entity unchanged.
                        if (entity.Rotation != 0.0 && entity.Rotation != 180.0)
                            entity.NeedSequenceLandscapeRotationOverride = true;
                    }
                }
            }
        }

        private void NotifyPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propName));

            // Dispatcher.Invoke is synchronous, so each notification waits until the control has
            // been invalidated on its dispatcher thread.
            Dispatcher.Invoke(InvalidateVisual);
        }

        private void OnMonitoringEngineServiceConnectionStatusChanged(ME.MonitoringEngineShared.Commands.ConnectionStatus connectionStatus)
        {
            // Status messages are dropped when there is no session, or when they belong to a
            // different connection request.
            if (_monitoringEngineServiceSession == null)
                return;

            if (_monitoringEngineServiceSession.ConnectionRequestId != connectionStatus.ConnectionRequestId)
                return;

            if (OnPiclConnectionStatusChanged != null)
                OnPiclConnectionStatusChanged(connectionStatus);
        }

        /// <summary>
        /// Records pass the same session and request-id filter before being forwarded and cached.
        /// </summary>
        private void OnMonitoringEngineServiceDeviceRecordsAvailable(ME.MonitoringEngineShared.Commands.CollectedDeviceRecords collectedDeviceRecords)
        {
            if (_monitoringEngineServiceSession == null)
                return;

            if (_monitoringEngineServiceSession.ConnectionRequestId != collectedDeviceRecords.ConnectionRequestId)
                return;

            // Subscribers get the full record list before the fields below are updated from it.
            if (OnPiclRecordsAvailable != null)
                OnPiclRecordsAvailable(collectedDeviceRecords.DeviceRecords);

            foreach (var deviceRecord in collectedDeviceRecords.DeviceRecords)
            {
                // Convert.ToBoolean treats a null value as false and throws FormatException for a
                // string other than "True" or "False".
                if (deviceRecord.ID == "001F")
                {
                    _isM511PrintJobComplete = Convert.ToBoolean(deviceRecord.Value);
                    continue;
                }

                if (ME.MonitoringEngineShared.PropertyKeys.FirmwareDriverRibbonRemainingPercentPropertyKey.Matches(deviceRecord.Component, deviceRecord.GUID))
                {
                    int value;
                    // A value that does not parse as an int keeps the previous cached reading
                    // rather than resetting it.
                    if (int.TryParse(deviceRecord.Value, out value))
                    {
                        _ribbonRemainingPercent = value;
                    }
                    continue;
                }

                if (ME.MonitoringEngineShared.PropertyKeys.FirmwareDriverRibbonRemainingMilsPropertyKey.Matches(deviceRecord.Component, deviceRecord.GUID))
                {
                    int value;
                    if (int.TryParse(deviceRecord.Value, out value))
                    {
                        _ribbonRemainingMils = value;
                    }
                    continue;
                }

                if (ME.MonitoringEngineShared.PropertyKeys.FirmwareDriverRibbonPartNumberPropertyKey.Matches(deviceRecord.Component, deviceRecord.GUID))
                {
                    // The part number is stored as received, so a null value overwrites any
                    // earlier one.
                    _ribbonPartNumber = deviceRecord.Value;
                    continue;
                }
            }
        }

        /// <summary>
        /// Handles the RibbonNotInstalled event of DirectPrintProcessor Type 1 Series Printer.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private bool? Type1DirectPrintProcessor_RibbonNotInstalled(object sender, EventArgs e)
        {
            // The nullable result of the warning dialog is returned directly to the processor that
            // raised the event.
            return _uiService.ShowWarningWithResult(TORVOVO.Common.Components.Properties.Resources.PrintControl_RibbonNotInstalled);
        }
}
