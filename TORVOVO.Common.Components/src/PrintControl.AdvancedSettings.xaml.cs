/*
 * Part of the print screen control that assembles print options for the advanced settings dialog,
 * looks up printer position offsets for the loaded label part, and handles the batch print, log
 * and print range actions. When common settings exist, GetAdvancedSettingsPrintOptions works on a
 * clone of PrintOptions filled from _commonSettings; otherwise it uses three cached driver values,
 * reloading them from the registry when any is missing. SetAdvancedSettingsAnalytics compares the
 * live PrintOptions with a candidate set, and SetAdvancedSettingsCommonSettings writes the same
 * four values back to _commonSettings and persists them. The printer error flags are combined into
 * one user-facing message, and the label design is scanned for undersized GS1 barcodes.
 */
namespace TORVOVO.Common.Components
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using Syranex.GS1;
    using ImageProcessing;
    using log4net;
    using LabelPreview;
    using TORVOVO.CommonData;
    using TORVOVO.Core;
    using TORVOVO.Core.Application;
    using TORVOVO.MEF.Contracts;
    using TORVOVO.Presentation;
    using TORVOVO.ShellAppCommunication;
    using TORVOVO.ShellAppCommunication.AddInView;
    using PrintEngine.Common;
    using PrintEngine.Common.Framework;
    using PrintEngine.Common.Framework.Extensions;
    using PrintEngine.LabelEditor;
    using PrintEngine.LabelPartsDB;
    using PrintEngine.Printing;
    using PrintEngine.Renderers;
    using PrintEngine.UDF;
    using PrintEngine.UDF.Logic;
    using TORVOVO.Common.Components.Extensions;
    using PrintEngine.LabelProperties;
    using System.Windows.Ink;
    using Prism;
    using PrintEngine.UDF.DataAdapters;
    using TORVOVO.Core.Services;

    /// <summary>
    /// The PrintControl xaml.
    /// </summary>
    public partial class PrintControl : VELMENIXUserControl, INotifyPropertyChanged, IDataErrorInfo
    {
        #region PrintOptionsMethods

        /// <summary>
        /// Get current selected options in AdvancedSettingsUserControl.
        /// </summary>
        /// <returns> The advanced settings print options.</returns>
        private PrintOptions GetAdvancedSettingsPrintOptions()
        {
            // Work on a clone so that cancelling the dialog leaves the live PrintOptions
            // untouched. Only the returned copy carries the changes.
            var updatedPrintOptions = PrintOptions.Clone();

            if (_commonSettings != null)
            {
                updatedPrintOptions.MirrorPrint = _commonSettings.IsMirrored;

                // Rotation needs both a driver that supports 180-degree rotation and the saved
                // setting. A saved true on a driver that cannot rotate still yields false.
                updatedPrintOptions.Rotate180 = Is180Rotatable(SelectedPrinter?.DriverName)
                                                && _commonSettings.IsRotated180;
                bool GraphicOrHybrid = ColorType == ColorType.Graphic || ColorType == ColorType.Hybrid;
                bool CutEnitiesExist = LabelDesignFile.UDFDesign.HasAnyCutEntities();
                // The saved end-of-job cut is applied only for a non-graphic, non-hybrid label
                // with no cut entities, no forced end-of-job cut for small labels, and post-print
                // printer settings in use. In every other case the clone keeps the cut option it
                // already had.
                if (!GraphicOrHybrid && !CutEnitiesExist && !IsCutAtEndOfJobSinceLabelTooSmall
                    && updatedPrintOptions.PostPrintUsePrinterSettings)
                {
                    updatedPrintOptions.EndOfJobCutOption = _commonSettings.EndOfJobCutOption;
                }
                updatedPrintOptions.ColorQuality = _commonSettings.ColorQuality;

                // Lets the extended options adjust the clone for the selected printer as well. The
                // clone is passed by reference, so its values can change after the assignments
                // above.
                ExtendedPrintOptions.GetAdvancedSettingsPrintOptions(
                    SelectedPrinter, _printerServices, updatedPrintOptions, true, false);
            }
            else
            {
                // With no common settings, only the non-direct (driver) printer matched by
                // Constants.J7300PrinterID takes mirror, rotation and cut from driver values.
                if (SelectedPrinter.PrinterId == PrintEngine.Common.Framework.Constants.J7300PrinterID && !SelectedPrinter.IsDirectPrinter)
                {
                    // All three cached values must be present to skip the registry. If any one is
                    // null, all three are read again.
                    if (_isJ7300DriverMirroredPrint != null
                        && _isJ7300DriverRotated180 != null
                        && _j7300DriverCutOption != null)
                    {
                        updatedPrintOptions.MirrorPrint = (bool)_isJ7300DriverMirroredPrint;
                        updatedPrintOptions.Rotate180 = (bool)_isJ7300DriverRotated180;
                        updatedPrintOptions.EndOfJobCutOption = (EndOfJobCutOption)_j7300DriverCutOption;
                    }
                    else
                    {
                        LoadJ7300DriverDefaults(updatedPrintOptions);
                    }
                }
                else
                {
                    // Selecting any other printer clears the cache, so switching back to the J7300
                    // driver printer reads the registry again.
                    _isJ7300DriverMirroredPrint = null;
                    _isJ7300DriverRotated180 = null;
                    _j7300DriverCutOption = null;
                }
            }

            // return a cloned and updated copy so we don't disturb the main ones until we want to save off.
            return updatedPrintOptions;
        }

        // Load the driver defaults for the mirror, 180-rotation, and cut options
        private void LoadJ7300DriverDefaults(PrintOptions printOptions)
        {
            try
            {
                // The registry values are looked up by the selected printer's name. A failure in
                // any of the three reads lands in the catch below.
                printOptions.MirrorPrint = RegistryHelper.GetMirrorPrintSubkeyValue(SelectedPrinter.PrinterName);
                // Only a stored value of exactly 2 turns Rotate180 on; any other value leaves it
                // false.
                printOptions.Rotate180 = RegistryHelper.GetAdditionalRotationSubkeyValue(SelectedPrinter.PrinterName) == 2;
                printOptions.EndOfJobCutOption = RegistryHelper.GetEndOfJobCutOptionForJ7300(
                    SelectedPrinter.PrinterName,
                    PrintOptions.LabelPartInfo.IsContinuous);

                // The null-coalescing assignments fill only the missing cache entries and keep any
                // value already cached.
                _isJ7300DriverMirroredPrint ??= printOptions.MirrorPrint;
                _isJ7300DriverRotated180 ??= printOptions.Rotate180;
                _j7300DriverCutOption ??= printOptions.EndOfJobCutOption;
            }
            catch
            {
                // On a registry failure the whole cache is cleared so the next call tries again.
                // Assignments already made to printOptions before the failure stay in place.
                _isJ7300DriverMirroredPrint = null;
                _isJ7300DriverRotated180 = null;
                _j7300DriverCutOption = null;
            }
        }

        /// <summary>
        /// Initializes advanced setting user control.
        /// </summary>
        /// <param name="printOptions">
        /// The print options. 
        /// </param>
        private void CreateAdvancedSettingsUserControl(PrintOptions printOptions)
        {
            // With null options no dialog is built, and SettingsUserControl keeps its previous
            // value.
            if (printOptions == null)
            {
                return;
            }

            var hasCutEntities = this.LabelDesignFile.UDFDesign.HasAnyCutEntities();

            var label = new List<LabelPreview.PrintLabelPreview>();

            // Replaces the printer on the options with the service's instance of the same name, so
            // the dialog works with the printer as the service currently knows it.
            printOptions.SelectedPrinter = _printerServices.GetPrinterByName(SelectedPrinter.PrinterName);

            // The dialog receives the label previews from whichever preview surface matches the
            // part's output orientation, landscape or portrait.
            if (printOptions.LabelPartInfo.OutputOrientation == LabelOutputOrientation.Landscape)
            {
                label = printControlLandscape.printPreviewLandscape.PreviewSurface.ListOfLabelPreview;
            }
            else
            {
                label = printControlPortrait.printPreviewPortrait.PreviewSurface.ListOfLabelPreview;
            }

            // For print-to-file, the dialog is built against the printer the label was designed
            // for, found from the design file's printer and driver names, rather than against the
            // file target.
            if (SelectedPrinter.IsPrintToFilePrinter())
            {
                string printerName;
                string printerDriverName;

                printerName = this.LabelDesignFile.PrinterName;
                printerDriverName = this.LabelDesignFile.PrinterDriverName;

                var designPrinter = PrintersSource.FindMatchingPrinter(printerName, printerDriverName, false);

                this.SettingsUserControl = new AdvancedSettingsUserControl(
                    designPrinter.PrinterName,
                    designPrinter.DriverName,
                    printOptions,
                    designPrinter.IsDirectPrinter,
                    this.LabelPartTape,
                    this.ColorType,
                    designPrinter.PrinterNameWithIndex,
                    hasCutEntities,
                    this.IsCutAtEndOfJobSinceLabelTooSmall,
                    this.UnitOfMeasure,
                    this.ExtendedPrintOptions,
                    label,
                    null,
                    PrintRegion);
            }
            else
            {
                this.SettingsUserControl = new AdvancedSettingsUserControl(
                    SelectedPrinter.PrinterName,
                    SelectedPrinter.DriverName,
                    printOptions,
                    SelectedPrinter.IsDirectPrinter,
                    this.LabelPartTape,
                    this.ColorType,
                    SelectedPrinter.PrinterNameWithIndex,
                    hasCutEntities,
                    this.IsCutAtEndOfJobSinceLabelTooSmall,
                    this.UnitOfMeasure,
                    this.ExtendedPrintOptions,
                    label,
                    null,
                    PrintRegion);
            }

            // Tear-off mode overrides the end-of-job cut after the dialog model is built, so it
            // wins over whatever the constructor chose.
            if (_isTearOff && SettingsUserControl != null && SettingsUserControl.AdvancedSettingsModel != null)
            {
                SettingsUserControl.AdvancedSettingsModel.PrintOptions.EndOfJobCutOption = EndOfJobCutOption.TearOff;
                SettingsUserControl.AdvancedSettingsModel.IsTearOff = _isTearOff;
            }
        }

        /// <summary>
        /// Updates print adjustment of a selected printer from the Material Settings database.
        /// </summary>
        private void UpdatePrintAdjustmentsForSelectedPrinter()
        {
            // Missing options mean there is nothing to adjust.
            if (PrintOptions == null)
            {
                return;
            }

            // Once an offset has been applied to these options, the lookup is skipped so a value
            // already chosen is not replaced.
            if (PrintOptions.HasPrintOffsetBeenApplied)
            {
                return;
            }

            // try to get the print offset based on the old "PrinterPartAdjustment" not the "DefaultPrinterPartAdjustment"
            // old "PrinterPartAdjustment" is the Print Offset table in the Material Settings. when a label is opened
            // and the user is ready to print at print time, we can check if a different offset has been set for the 
            // corresponding printer and tape. if it has, we will use it for this printing session.

            var customPartsDatabase = TORVOVO.Core.BWServiceLocator.Current.GetCustomPartsDatabase();
            // Without the custom parts database or its adjustment list, no offset of either kind
            // is applied, not even the default printer part adjustment below.
            if (customPartsDatabase == null || customPartsDatabase.StandardPartsAdjustments == null)
            {
                return;
            }

            // Get the priority default print adjustments.
            var priorityAdjustments = customPartsDatabase.StandardPartsAdjustments.Where(
                adjustment => adjustment.Priority == 0);

            // Get the non-priority print adjustments.
            var selectedPartAdjustments = customPartsDatabase.StandardPartsAdjustments.Where(
                adjustment => adjustment.Priority > 0);

            // Priority-0 entries are narrowed to the loaded part's Id. These queries are deferred
            // and only run at the Count() calls below.
            var partSpecificAdjustments = priorityAdjustments.Where(
                    a => a.PartId == PrintOptions.LabelPartInfo?.Id);

            // A null Name, or a null LabelPartInfo, leaves labelPartName null, which later
            // disables the name-based lookup.
            string labelPartName = PrintOptions.LabelPartInfo?.Name;
            string partYNumber = null;

            if (!string.IsNullOrEmpty(labelPartName))
            {
                labelPartName = RelatedPart.UpdatePartNameByChangingFirstCharacter(labelPartName);
                // The Y number is the second token after splitting on ':' or '|'. For example,
                // "Tape: Y12345" splits into "Tape" and " Y12345", and trimming 'Y' and spaces
                // gives "12345".
                var partNameForComparision = labelPartName.Split(new char[] { ':', '|' },
                    StringSplitOptions.RemoveEmptyEntries);

                if (partNameForComparision != null && partNameForComparision.Length > 1)
                {
                    // Trim strips 'Y' and spaces from both ends only, so inner characters of the
                    // token are kept.
                    partYNumber = partNameForComparision[1].Trim(new char[] { 'Y', ' ' });
                }
                else
                {
                    // A name with no separator falls back to the part's DefaultYNumber.
                    partYNumber = PrintOptions.LabelPartInfo?.DefaultYNumber;
                }

                // Cuts the name at the first Y-number delimiter, or failing that at the catalog-id
                // delimiter, so it matches the PartName stored with adjustments.
                if (labelPartName.Contains(YNumberDelimiter))
                {
                    labelPartName = labelPartName.Remove(
                        labelPartName.IndexOf(YNumberDelimiter, StringComparison.OrdinalIgnoreCase));
                }
                else if (labelPartName.Contains(CatalogIdNumberDelimiter))
                {
                    labelPartName = labelPartName.Remove(
                        labelPartName.IndexOf(CatalogIdNumberDelimiter, StringComparison.OrdinalIgnoreCase));
                }
            }

            var defaultPrinterPartAdjustmentDatabase =
                TORVOVO.Core.BWServiceLocator.Current.GetDefaultPrinterPartAdjustmentDatabase();

            // The J7300-type driver lookup also takes the printer's direct flag, so direct and
            // driver connections can have separate defaults. Other printers are looked up by
            // friendly name and Y number only.
            DefaultPrinterPartAdjustment defaultPrinterPartAdjustment = !Common.IsSyranexJ7300Printer(this.SelectedPrinter.DriverName)
                ? defaultPrinterPartAdjustmentDatabase?.GetDefaultPrinterPartAdjustment(
                      this.SelectedPrinter.PrinterFriendlyName,
                      partYNumber)
                : defaultPrinterPartAdjustmentDatabase?.GetDefaultPrinterPartAdjustmentForDirectOrDriver(
                      this.SelectedPrinter.PrinterFriendlyName, this.SelectedPrinter.IsDirectPrinter,
                      partYNumber);

            if (defaultPrinterPartAdjustment != null)
            {
                // Default adjustments are stored separately from the printer-specific
                // PrintAdjustment values, converted to inches through PartDimensionInInches.
                PrintOptions.DefaultPrinterPartAdjustmentHorizontal =
                    defaultPrinterPartAdjustment.HorizontalAdjustment.PartDimensionInInches();
                PrintOptions.DefaultPrinterPartAdjustmentVertical =
                    defaultPrinterPartAdjustment.VerticalAdjustment.PartDimensionInInches();
                PrintOptions.DefaultPrinterPartAdjustmentRotation = defaultPrinterPartAdjustment.Rotation;
            }

            // Starts empty, so with no part name the count below is zero.
            IEnumerable<PrinterPartAdjustment> specificPartAdjustments = new List<PrinterPartAdjustment>();

            if (labelPartName != null)
            {
                // Specific entries must match both part Id and the trimmed part name. They are
                // ordered by ascending Priority, so the lowest positive priority is tried first.
                specificPartAdjustments = selectedPartAdjustments.Where(
                    a =>
                        a.PartId == PrintOptions.LabelPartInfo?.Id && a.PartName == labelPartName)
                    .OrderBy(a => a.Priority);
            }

            var adjustmentCount = partSpecificAdjustments.Count();
            var specificPartAdjustmentCount = specificPartAdjustments.Count();

            // No default and no specific entry leaves the print adjustments untouched.
            if (adjustmentCount == 0 && specificPartAdjustmentCount == 0)
            {
                return;
            }

            // The single default entry is used only when no specific entry exists. With several
            // defaults and no specific entries, the loop below is empty and nothing is set.
            if (adjustmentCount == 1 && specificPartAdjustmentCount == 0)
            {
                this.UpdatePrintAdjustmentWithoutPriority(partSpecificAdjustments.First());
                return;
            }

            // The first specific entry whose PrinterName equals either the selected printer's name
            // or its driver name wins; later entries are ignored.
            foreach (var printerPartAdjustment in specificPartAdjustments)
            {
                if (this.SelectedPrinter == null)
                {
                    return;
                }

                if (printerPartAdjustment.PrinterName == this.SelectedPrinter.PrinterName ||
                    printerPartAdjustment.PrinterName == this.SelectedPrinter.DriverName)
                {
                    PrintOptions.PrintAdjustmentHorizontal =
                        printerPartAdjustment.HorizontalAdjustment.PartDimensionInInches();
                    PrintOptions.PrintAdjustmentVertical =
                        printerPartAdjustment.VerticalAdjustment.PartDimensionInInches();
                    return;
                }
            }
        }

        /// <summary>
        /// Applies one priority-0 adjustment depending on how it is scoped to printers. An entry
        /// matching none of the three cases below changes nothing.
        /// </summary>
        private void UpdatePrintAdjustmentWithoutPriority(PrinterPartAdjustment selectedPartAdjustment)
        {
            if (this.PrintOptions == null || selectedPartAdjustment == null)
            {
                return;
            }

            // A general entry with no printer name applies to every printer.
            if (!selectedPartAdjustment.IsSpecificPrinter && string.IsNullOrEmpty(selectedPartAdjustment.PrinterName))
            {
                this.PrintOptions.PrintAdjustmentHorizontal =
                    selectedPartAdjustment.HorizontalAdjustment.PartDimensionInInches();
                this.PrintOptions.PrintAdjustmentVertical =
                    selectedPartAdjustment.VerticalAdjustment.PartDimensionInInches();
            }

            // A general entry with a printer name applies when that name equals the selected
            // driver name. When more than one case matches, the later one's values are the ones
            // that remain.
            if (!selectedPartAdjustment.IsSpecificPrinter
                && selectedPartAdjustment.PrinterName == this.SelectedPrinter.DriverName)
            {
                this.PrintOptions.PrintAdjustmentHorizontal =
                    selectedPartAdjustment.HorizontalAdjustment.PartDimensionInInches();
                this.PrintOptions.PrintAdjustmentVertical =
                    selectedPartAdjustment.VerticalAdjustment.PartDimensionInInches();
            }

            // A printer-specific entry applies only to the printer with exactly that name.
            if (selectedPartAdjustment.IsSpecificPrinter
                && selectedPartAdjustment.PrinterName == this.SelectedPrinter.PrinterName)
            {
                this.PrintOptions.PrintAdjustmentHorizontal =
                    selectedPartAdjustment.HorizontalAdjustment.PartDimensionInInches();
                this.PrintOptions.PrintAdjustmentVertical =
                    selectedPartAdjustment.VerticalAdjustment.PartDimensionInInches();
            }
        }

        /// <summary>
        /// Compares the live PrintOptions with the candidate options, so it gives results only if
        /// called before the candidate replaces them. Each differing setting sends its own event,
        /// so changing mirror and rotation together sends two events under the same event name.
        /// </summary>
        private void SetAdvancedSettingsAnalytics(PrintOptions printOptions)
        {
            if (printOptions == null)
            {
                return;
            }

            // Any exception from the comparison or the analytics service is swallowed, so tracking
            // never interrupts saving the settings.
            try
            {
                if (this.PrintOptions.PrintAdjustmentHorizontal != printOptions.PrintAdjustmentHorizontal
                    || this.PrintOptions.PrintAdjustmentVertical != printOptions.PrintAdjustmentVertical)
                {
                    var newValue = $"Printer Position Adjustment: horizontal {printOptions.PrintAdjustmentHorizontal} x vertical" +
                                   $" {printOptions.PrintAdjustmentVertical}";
                    var eventName = "Print page. Printer position adjustment changed event.";
                    _analyticsService.TrackEvent(eventName, newValue);
                }

                if (this.PrintOptions.PrintToFile != printOptions.PrintToFile)
                {
                    var newValue = $"Where to print: is print to file {printOptions.PrintToFile}";
                    var eventName = "Print page. Where to print changed event.";
                    _analyticsService.TrackEvent(eventName, newValue);
                }

                if (this.PrintOptions.MirrorPrint != printOptions.MirrorPrint)
                {
                    var newValue = $"Page layout: is mirror print {printOptions.MirrorPrint}";
                    var eventName = "Print page. Page layout changed event.";
                    _analyticsService.TrackEvent(eventName, newValue);
                }

                if (this.PrintOptions.Rotate180 != printOptions.Rotate180)
                {
                    var newValue = $"Page layout: is rotated 180 {printOptions.Rotate180}";
                    var eventName = "Print page. Page layout changed event.";
                    _analyticsService.TrackEvent(eventName, newValue);
                }

                if (this.PrintOptions.EndOfJobCutOption != printOptions.EndOfJobCutOption)
                {
                    var newValue = $"Cut options: {printOptions.EndOfJobCutOption}";
                    var eventName = "Print page. Cut options changed event.";
                    _analyticsService.TrackEvent(eventName, newValue);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes back the four values that GetAdvancedSettingsPrintOptions reads from
        /// _commonSettings, so the next dialog opens with them. SaveToStorage persists them.
        /// </summary>
        private void SetAdvancedSettingsCommonSettings(PrintOptions printOptions)
        {
            if (_commonSettings == null)
            {
                return;
            }

            _commonSettings.IsMirrored = printOptions.MirrorPrint;
            _commonSettings.IsRotated180 = printOptions.Rotate180;
            _commonSettings.EndOfJobCutOption = printOptions.EndOfJobCutOption;
            _commonSettings.ColorQuality = printOptions.ColorQuality;
            _commonSettings.SaveToStorage();
        }

        #endregion

        #region ButtonEvents

        private void sendToBatchPrintClick(object sender, RoutedEventArgs e)
        {
            // Closes the popup before raising the routed event, so the menu is not left open while
            // the batch print request is handled.
            SendToBatchPrintPopup.IsOpen = false;
            SendToBatchPrintEventArgs args = new SendToBatchPrintEventArgs(SendToBatchPrintEvent);
            if (SelectedPrinter != null)
            {
                args.PrinterName = SelectedPrinter.PrinterName;
                args.DriverName = SelectedPrinter.DriverName;
                // For J7300-type drivers, the original print mode name is sent so the batch job
                // keeps the chosen quality mode.
                if (Common.IsSyranexJ7300Printer(SelectedPrinter.DriverName))
                {
                    args.PrintQualityMode = SelectedPrintModeOption.OriginalPrintModeName;
                }
            }
            RaiseEvent(args);
        }

        private void sendToSavedJobClick(object sender, RoutedEventArgs e)
        {
            SendToBatchPrintPopup.IsOpen = false;
            // Refreshes the saved job list first, so the emptiness check and the dialog see
            // current jobs.
            this.FileManager.PopulateFileLocationMetadata(true);
            if (!this.FileManager.JobMetadataList.Any())
            {
                _uiService.ShowWarning(Properties.Resources.SendToBatchPrint_EmptyJobs,
                                                 Properties.Resources.SendToBatchPrint_BatchPrint);
                return;
            }

            SelectJobDialog dialog = new SelectJobDialog(this.FileManager);
            var dialogResult = this.GetUiService().Show(dialog, Properties.Resources.SelectJobDialog_Header);
            // A cancelled dialog raises no event.
            if (!dialogResult)
            {
                return;
            }

            SendToBatchPrintEventArgs args = new SendToBatchPrintEventArgs(SendToSavedJobEvent);
            // The event carries the chosen job together with the printer, so the handler knows
            // which saved job to add to.
            args.Job = dialog.SelectedJob;
            if (SelectedPrinter != null)
            {
                args.PrinterName = SelectedPrinter.PrinterName;
                args.DriverName = SelectedPrinter.DriverName;
                if (Common.IsSyranexJ7300Printer(SelectedPrinter.DriverName))
                {
                    args.PrintQualityMode = SelectedPrintModeOption.OriginalPrintModeName;
                }
            }
            RaiseEvent(args);
        }

        private void sendToBatchPrintBtnClick(object sender, RoutedEventArgs e)
        {
            // Toggles the popup, so a second click on the button closes it.
            SendToBatchPrintPopup.IsOpen = !SendToBatchPrintPopup.IsOpen;
        }


        private void OnCheckForErrorsCheckedChanged(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            // An indeterminate (null) check state leaves the stored flag unchanged, but the
            // settings are still saved.
            if (checkBox.IsChecked.HasValue)
            {
                _commonSettings.CheckForErrorsBeforePrintingChecked = checkBox.IsChecked.Value;
            }

            _commonSettings.SaveToStorage();
        }

        private void PrintProcessorPrintCompleted(object sender, bool cancelled)
        {
            // After printing counter labels, the print range is moved on from the current range,
            // unless counter labels are being reprinted.
            if (this.PrintOptions.HasCounter && !this.IsReprintingCounterLabels)
            {
                this.SetPrintRangeBasedInCounterLabelNumber(this.PrintRange.StartLabel, this.PrintRange.EndLabel);
            }
        }

        private void ViewLogsClick(object sender, EventArgs e)
        {
            // Zips the logs before opening the folder, so the archive is already there when the
            // folder is shown.
            ZipUpLogsAndDisplayUnhandledErrorMessage();
            var hyperlink = new Hyperlink
            {
                NavigateUri = new Uri(Path.Combine(_productEnvironmentService.DocumentsPath, "Contoso Workstation Logs"))
            };
            // DoClick raises RequestNavigate, and this handler opens the local folder path through
            // the shell.
            hyperlink.RequestNavigate += (a, b) =>
            {
                Process.Start(hyperlink.NavigateUri.LocalPath);
            };
            hyperlink.DoClick();
        }
        #endregion

        private void OnSplashScreenClose()
        {
            if (this.LabelDesignFile == null)
            {
                return;
            }

            // Before a printer is selected, the driver name comes from the label design file.
            var printerDriverName = SelectedPrinter == null ? LabelDesignFile.PrinterDriverName : SelectedPrinter.DriverName;
            var isAlternateColorPrinter = AlternateColorHelper.PrinterSupportsAlternateColorSets(printerDriverName);
            // The ink mismatch check runs only for printers that support alternate color sets, and
            // only when the app supports ink cartridges.
            if (isAlternateColorPrinter && InkCartridgeSupportedApp)
            {
                CheckForInstalledInkMismatch();
            }
        }

        private void ResetCustomPrintRange()
        {
            CustomPrintRanges.Clear();
            // Replaces all custom ranges with one range from label 1 to the last label. The last
            // label is the counter label count when the options have a counter, otherwise the
            // printable label count.
            var printRange = new ReversablePrintRange
            {
                StartLabel = 1,
                EndLabel = this.PrintOptions.HasCounter ? CounterNumberOfLabels : PrintableLabelsCount
            };

            CustomPrintRanges.Add(printRange);

            // Both orientation controls are null-checked because either may not exist; each one
            // that exists restores its range display.
            printControlLandscape?.labelsToPrintControl.RestorePrintRange();
            printControlPortrait?.labelsToPrintControl.RestorePrintRange();
        }

        private string CustomPrintRangeString()
        {
            // Only the lowest start and highest end are shown. For example, ranges 3-5 and 8-10
            // give "3 - 10", so any gaps are not shown. With null PrintOptions both values are
            // null and only the prefix and " - " remain.
            var minimumStartLabel = this.PrintOptions?.PrintRanges.Min(r => r.StartLabel);
            var maximumEndLabel = this.PrintOptions?.PrintRanges.Max(r => r.EndLabel);
            return PrintRangeString + minimumStartLabel + " - " + maximumEndLabel;
        }

        private Visibility GetAutoDiscoveredPrinterInfoVisibility()
        {
            // A printer selection error hides the info even for an auto-discovered printer.
            if (_hasPrinterSelectionError)
            {
                return Visibility.Collapsed;
            }

            // Printers found through network service discovery have names containing the
            // "._pdl-datastream._tcp.local" service suffix; only those show the info.
            if (this.SelectedPrinter?.PrinterName != null && this.SelectedPrinter.PrinterName.Contains("._pdl-datastream._tcp.local"))
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        private string SetPrinterLevelErrorMessaging()
        {
            // Messages are added in a fixed order: selection, cutter jam, battery, lock lever,
            // leading edge, then substrate stall. Two AppendLine calls put a blank line between
            // them. For example, a cutter jam and low battery give the jam text, a blank line,
            // then the battery text.
            StringBuilder sb = new StringBuilder();
            if (_hasPrinterSelectionError)
            {
                sb.Append(Properties.Resources.PrintControl_OriginalPrinterNotAvailable);
            }

            if (_hasCutterJamError)
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine();
                    sb.AppendLine();
                }
                sb.Append(Properties.Resources.PrinterErrorStatus_CutterJam);
            }

            if (_hasBatteryLowError)
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine();
                    sb.AppendLine();
                }
                sb.Append(Properties.Resources.PrinterErrorStatus_BatteryLow);
            }

            if (_hasLockLeverOpenError)
            {
                // The lock lever message is shown only when a driver name is known, because its
                // text depends on the printer model check.
                if (!string.IsNullOrWhiteSpace(this.SelectedPrinter?.DriverName))
                {
                    if (sb.Length > 0)
                    {
                        sb.AppendLine();
                        sb.AppendLine();
                    }
                    // Printers matched by this model check get the cover text; all other printers
                    // get the lock text.
                    if (Common.IsSyranexM710Printer(SelectedPrinter.DriverName))
                    {
                        sb.Append(Properties.Resources.PrinterErrorStatus_HeadOpenCover);
                    }
                    else
                    {
                        sb.Append(Properties.Resources.PrinterErrorStatus_HeadOpenLock);
                    }
                }
            }

            if (_hasLeadingEdgeError)
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine();
                    sb.AppendLine();
                }

                sb.Append(Properties.Resources.PrinterErrorStatus_LeadingEdgeError);
            }

            if (_hasSubstrateStallError)
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine();
                    sb.AppendLine();
                }

                sb.Append(Properties.Resources.PrinterErrorStatus_SubstrateStallError);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Check for any GS1 Barcodes that do not meet the minimum size requirements to avoid aggregation failures
        /// </summary>
        /// <returns></returns>
        private bool LabelContainsSmallGS1Barcode()
        {
            // Walks every entity in every region and flags a GS1 barcode whose Density is below
            // the minimum mil size divided by 1000. The 0.00001 tolerance keeps values a rounding
            // error below the limit from being flagged. For example, a minimum of 10 mils gives a
            // limit of 0.00999, so a density of 0.0099 is flagged but 0.01 is not. Comparing the
            // nullable result with true turns a missing design or region list into false.
            var hasSmallGS1Barcode = LabelDesignFile?.UDFDesign?.Regions?
                                         .SelectMany(region => region.LabelEntities ?? Enumerable.Empty<EntityBase>())
                                         .OfType<BarcodeEntity>()
                                         .Any(barcode => barcode.BarcodeType.IsGs1TypeBarcode() &&
                                                         barcode.Density <
                                                         barcode.BarcodeType.GetMinMilSize() / 1000.0 - 0.00001) ==
                                     true;
            return hasSmallGS1Barcode;
        }
    }
}
