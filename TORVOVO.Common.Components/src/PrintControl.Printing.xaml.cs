/*
 * Prepares a label print job from the print control's current state and sends it to a print
 * processor. SetupInkjetPrintQualityControl fills the print-mode option list from a quality-mode
 * database and restores an earlier choice. DoPrint is the main path: it resolves the printer with
 * GetCurrentPrinter and reads supplies with GetSupplyInfo, then stops on failed checks. It merges
 * stored settings through GetPrintOptionsFromCommonSettings and builds a per-job options object
 * for color, cut and quality. It then creates a processor that either prints at once or goes
 * through DoPrintDriver. Dialogs and control updates go through Dispatcher.Invoke, so these steps
 * reach the UI thread whichever thread DoPrint runs on.
 */
namespace TORVOVO.Common.Components
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Printing;
    using System.Windows;
    using System.Windows.Controls;
    using log4net;
    using TORVOVO.Common.Components.Controls.PrintControl;
    using TORVOVO.Common.Components.Extensions;
    using TORVOVO.Core;
    using TORVOVO.Core.Application;
    using TORVOVO.Core.Services;
    using TORVOVO.Presentation;
    using TORVOVO.Presentation.Helpers;
    using PrintEngine;
    using PrintEngine.Common;
    using PrintEngine.Logging;
    using PrintEngine.LabelPartsDB;
    using PrintEngine.PrinterServices;
    using PrintEngine.PrinterServices.Caltenor;
    using CartridgeType = PrintEngine.PrinterServices.Caltenor.CartridgeType;
    using PrintEngine.PrinterServices.PICL;
    using PrintEngine.Printing;
    using PrintEngine.Printing.Direct;
    using PrintEngine.UDF;
    using Resources = TORVOVO.Common.Components.Properties.Resources;
    using PrintEngine.UDF.Databinding;
    using PrintEngine.UDF.Databinding.SerializedData;
    using PrintEngine.PrinterSpecificInfo;
    using PrintEngine.Renderers;
    using System.IO;

    /// <summary>
    /// Interaction logic for PrintControl.xaml
    /// </summary>
    public partial class PrintControl : VELMENIXUserControl, INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>
        /// Rebuilds PrintModeOptions and chooses a selection. The remembered choice for the current
        /// design comes first, then the choice selected before the rebuild, then the mode in the
        /// common settings, then the index stored for the printer.
        /// </summary>
        private void SetupInkjetPrintQualityControl(InkjetPrintQualityModeDatabase inkjetPrintQualityModeDatabase)
        {
            // The name is read before the Clear below so it survives the rebuild of the list.
            var printModeNameSelectedBeforeClear = this.SelectedPrintModeOption?.OriginalPrintModeName;
            var lastPrintSelectionForDesign = string.Empty;
            // A mode remembered under _currentDesignFileHash replaces the current selection, so a
            // design gets back its last mode; a blank entry or a case-insensitive match changes
            // nothing.
            if (_designFileLastPrintModeOptXref.TryGetValue(_currentDesignFileHash, out var priorSelectionForDesign))
                lastPrintSelectionForDesign = priorSelectionForDesign;
            if (!string.IsNullOrWhiteSpace(lastPrintSelectionForDesign) && !string.Equals(lastPrintSelectionForDesign, printModeNameSelectedBeforeClear, StringComparison.InvariantCultureIgnoreCase))
                printModeNameSelectedBeforeClear = lastPrintSelectionForDesign;

            this.PrintModeOptions.Clear();

            // With a null database or info list the option list stays empty, and every selection
            // branch below then yields null.
            if (inkjetPrintQualityModeDatabase?.InkjetPrintQualityInfos != null)
            {
                var inkjetPrintQualityInfoLst = inkjetPrintQualityModeDatabase.InkjetPrintQualityInfos;
                IEnumerable<PrintSettings> printSettings = Enumerable.Empty<PrintSettings>();

                // Settings are looked up in three stages: entries listing the part's default Y
                // number, then entries listing the substrate B number, then the entry marked
                // IsDefault. Each stage runs only when the one before found nothing, and ToList
                // keeps Any from re-running the query.
                if (!string.IsNullOrWhiteSpace(this.LabelDesignFile.PartInfo?.DefaultYNumber))
                    printSettings = inkjetPrintQualityInfoLst.Where(i => i.YNumbers.Contains(this.LabelDesignFile.PartInfo.DefaultYNumber)).SelectMany(i => i.Settings).ToList();

                if (!printSettings.Any() && BiDiInfo?.SubstrateBNumber != null)
                    printSettings = inkjetPrintQualityInfoLst.Where(i => i.BNumbers.Contains(BiDiInfo.SubstrateBNumber)).SelectMany(i => i.Settings).ToList();

                if (!printSettings.Any())
                {
                    // When no entry is marked default, the null-conditional gives null and the
                    // list is left empty.
                    IEnumerable<PrintSettings> defaultSetting = inkjetPrintQualityInfoLst.FirstOrDefault(x => x.IsDefault)?.Settings;
                    printSettings = defaultSetting ?? Enumerable.Empty<PrintSettings>();
                }

                // One option is added per setting, in database order; settings that share a print
                // mode are not merged.
                foreach (var item in printSettings)
                {
                    this.PrintModeOptions.Add(new PrintModeOptionViewModel(item.PrintMode));
                }
            }

            // Set print Print Mode Option
            if (!string.IsNullOrEmpty(printModeNameSelectedBeforeClear))
            {
                // Names match case-insensitively; if the remembered mode is not offered for this
                // part, the selection becomes null and no later branch is tried.
                this.SelectedPrintModeOption = this.PrintModeOptions.FirstOrDefault(x =>
                    string.Equals(x.OriginalPrintModeName, printModeNameSelectedBeforeClear, StringComparison.InvariantCultureIgnoreCase));
            }
            else if (this._commonSettings != null && !string.IsNullOrEmpty(this._commonSettings.PrintModeOption))
            {
                this.SelectedPrintModeOption = this.PrintModeOptions.FirstOrDefault(x =>
                    string.Equals(x.OriginalPrintModeName, this._commonSettings.PrintModeOption, StringComparison.InvariantCultureIgnoreCase));
            }
            else
            {
                // A value of -1 means no stored index; any other value is used as a direct index
                // when it lies within the bounds of PrintModeOptions, otherwise the first option is used.
                var printQualityModeIndex = PrintEngine.Common.Framework.RegistryHelper.GetPrintQualityModeIndex(this.SelectedPrinter.PrinterName);
                // With three options, a stored index of 2 selects the third option, while 3 or -1
                // selects the first; with no options the selection is null.
                this.SelectedPrintModeOption = printQualityModeIndex < 0 || printQualityModeIndex >= this.PrintModeOptions.Count ? this.PrintModeOptions.FirstOrDefault() : this.PrintModeOptions[printQualityModeIndex];
            }
        }

        /// <summary>
        /// Performs the actions required to print
        /// </summary>
        /// <param name="showPrintPopup">
        /// Indicates whether a popup a user's guide popup should be shown after printing
        /// </param>
        private bool DoPrint(bool showPrintPopup = true)
        {
            // Becomes true only when the direct processor's default-dialog path finishes without
            // an exception; every early exit and every other path returns false.
            bool setDirectPrintReady = false;
            var currentPrinter = this.GetCurrentPrinter();
            // GetCurrentPrinter has already logged this case, so the job ends here without a
            // message.
            if (currentPrinter == null)
            {
                return false;
            }

            var supplyInfo = this.GetSupplyInfo(currentPrinter);
            // Both values may be null when the printer reports no supplies, and later checks test
            // them before use.
            var biDiInfo = supplyInfo?.NativeBiDi;

            var labelPart = this.PrintOptions.LabelPartInfo;
            // This writes to the control's own PrintOptions part, not to the per-job copy made
            // later; without supply info the rotation falls back to its type's default.
            labelPart.MaxZoneRotation = supplyInfo?.LabelPartInfo?.MaxZoneRotation ?? default;

            // The two-sided mismatch check applies only when printing to a device, to the driver
            // matched by the first check, with DoubleSided selected. Dispatcher.Invoke blocks
            // until the message box closes, so the spinner is disposed first and ShowPrintSpinner
            // runs after the user confirms.
            if (!this.PrintOptions.PrintToFile && currentPrinter.PrinterInfo.DriverName.IsBradyi7500Printer() &&
                this.PrintOptions.SideToPrint == PrintEngine.Printing.SideToPrint.DoubleSided &&
                ExtendedPrintOptionsI7500.IsTwoSidedPrintingMismatchedWithPrinterOptions(biDiInfo))
            {
                this._printSpinner?.Dispose();
                this.Dispatcher.Invoke(() =>
                {
                    _messageService.Show(null, Properties.Resources.Error_PrintJobFailedTwoSidedPrintingMisMatching, Properties.Resources.Error_SyranexPrint, MessageBoxButton.OK, MessageBoxImage.Error);
                });
                ShowPrintSpinner();
                return false;
            }

            // IsCutEntitiesError shows its own error, so nothing more is reported here.
            if (this.IsCutEntitiesError(supplyInfo))
            {
                return false;
            }

            this.ValidateBarcodes();

            this.UDFDesign.RefreshDateTimeData(false);

            if (this.BeforePrintAction != null)
            {
                // BeforePrintAction returns a bool on the UI thread; false cancels the job before
                // any option is changed.
                var result = this.Dispatcher.Invoke(this.BeforePrintAction);
                if (!result)
                {
                    return false;
                }
            }

            // Stored settings are reloaded on every print and overwrite mirroring, rotation, color
            // quality and possibly the cut option on PrintOptions.
            this.GetPrintOptionsFromCommonSettings();

            // This must follow the settings load above. For this driver, when it is not a direct
            // printer, non-null driver-level values replace the loaded mirror, rotation and cut
            // values, and null ones keep them.
            if (PrintEngine.Printing.Common.IsSyranexJ7300Printer(this.SelectedPrinter?.DriverName) && !this.SelectedPrinter.IsDirectPrinter)
            {
                PrintOptions.MirrorPrint = this._isJ7300DriverMirroredPrint.HasValue ? this._isJ7300DriverMirroredPrint.Value : this.PrintOptions.MirrorPrint;
                PrintOptions.Rotate180 = this._isJ7300DriverRotated180.HasValue ? this._isJ7300DriverRotated180.Value : this.PrintOptions.Rotate180;
                PrintOptions.EndOfJobCutOption = this._j7300DriverCutOption.HasValue ? this._j7300DriverCutOption.Value : this.PrintOptions.EndOfJobCutOption;
            }

            // Adjustments are updated before the clone, so the per-job copy takes the values for
            // the selected printer.
            this.UpdatePrintAdjustmentsForSelectedPrinter();

            // From here on, job settings go on the object returned by Clone, while the earlier
            // steps changed PrintOptions itself.
            var currentPrintOptions = this.PrintOptions.Clone();
            currentPrintOptions.LabelsToPrint = LabelsToPrint.AllLabels;
            currentPrintOptions.SelectedPrinter = currentPrinter;
            currentPrintOptions.DrawMode = DrawMode.Print;
            currentPrintOptions.AuthorName = Environment.UserName;
            currentPrintOptions.ClientId = this._analyticsService.GetClientId();

            // A quality mode is only passed for J7300 and M811 drivers; when no
            // SelectedPrintModeOption is set, no quality mode is passed.
            if (PrintEngine.Printing.Common.IsSyranexJ7300Printer(this.SelectedPrinter?.DriverName) || PrintEngine.Printing.Common.IsSyranexM811JPrinter(this.SelectedPrinter?.DriverName))
                currentPrintOptions.SetQualityMode = this.SelectedPrintModeOption?.OriginalPrintModeName;
            else
                currentPrintOptions.SetQualityMode = null; // Don't pass any print mode option if not selected or not supported

            // need to update part based upon change of printer.
            var labelPartInfo = (supplyInfo != null && this.StorePrintJobOnPrinter && currentPrinter.PrinterInfo.DriverName.IsBradyi7500Printer()) ? supplyInfo.LabelPartInfo : this.InstalledPart;

            LabelPartInfoCommonExtensions.UpdateLabelPartInfo(
                currentPrintOptions,
                this.SelectedPrinter.DriverName,
                this.LabelPartTapeColor,
                labelPartInfo,
                this.InstalledLabelPartMismatch);

            // This reads LabelPartInfo from the per-job options, so it runs after
            // UpdateLabelPartInfo.
            SetEndOfJobOptionForDoubleSidedPrint(currentPrintOptions, currentPrinter);

            // When the printer supports alternate color sets, the cartridge type comes from supply
            // info. When it is None, only the error flags are set and printing goes on.
            if (AlternateColorHelper.PrinterSupportsAlternateColorSets(this.SelectedPrinter.DriverName))
            {
                var biDiCartridge = CartridgeColorSetHelper.GetCartridgeTypeFromSupplyInfo(supplyInfo);
                if (biDiCartridge != CartridgeType.None)
                {
                    this.InstalledCartridgeType = biDiCartridge;
                }
                else // Cartridge Type not available
                {
                    this.CartridgeBidiNotAvailable = true;
                    this.ColorModeMismatch = false;
                    this.InkCartridgeErrorVisibility = Visibility.Visible;
                }
            }

            // Color mapping: Spot prints as Full. Alternate falls back to Standard when the
            // cartridge is full-color only or sets are unsupported. Standard with an
            // alternate-only cartridge is either blocked or switched to Alternate. Any other type
            // passes through.
            if (this.ColorType == ColorType.Spot)
            {
                //If the Spot mode is selected ,Mapping to
                //PrintEngine.Common.ColorType.Full color type for printing the label in full color.
                currentPrintOptions.ColorType = ColorType.Full;
            }
            else if (this.ColorType == ColorType.Alternate &&
                (this.InstalledCartridgeType == CartridgeType.FullColorOnly || !AlternateColorHelper.PrinterSupportsAlternateColorSets(this.SelectedPrinter.DriverName)))
            {
                // Allow Alternate Color Selection/Printing only if the supported cartridge is installed
                currentPrintOptions.ColorType = ColorType.Standard;

                // If J2000(DriverName because printer not selected) and InstalledCartridgeType == CartridgeType.FullColorOnly
                //     Enable coloring the print button red
                //     Raise an error message on print control panel
                if (
                    PrintEngine.Printing.Common.IsCaltenorPrinter(currentPrintOptions.SelectedPrinter)
                    && _enforceAllCartridgeMismatches
                )
                {
                    this.InkCartridgeErrorVisibility = Visibility.Visible;
                    this.ColorModeMismatch = true;
                    this.CartridgeBidiNotAvailable = false;
                    this.printButton.IsEnabled = true;
                }
            }
            else if (this.ColorType == ColorType.Standard && this.InstalledCartridgeType == CartridgeType.AlternateColorOnly && AlternateColorHelper.PrinterSupportsAlternateColorSets(this.SelectedPrinter.DriverName) &&
                this.InkCartridgeSupportedApp)
            {
                // Under either enforcement flag the job is blocked: an error is shown, the print
                // button is disabled and false is returned.
                if (this._enforceAllCartridgeMismatches || this._enforceAlternateColorMismatches)
                {
                    string message = string.Format(CultureInfo.CurrentCulture, Properties.Resources.InkCartridgeError_OnPrintClick,
                        Properties.Resources.CartridgeName_J20_RYK, Properties.Resources.CartridgeName_J20_CMY);

                    Dispatcher.Invoke(() =>
                        _messageService.Show(null, message, Properties.Resources.Error_SyranexPrint, MessageBoxButton.OK, MessageBoxImage.Error));

                    this.InkCartridgeErrorVisibility = Visibility.Visible;
                    this.ColorModeMismatch = true;
                    this.CartridgeBidiNotAvailable = false;
                    this.printButton.IsEnabled = false;
                    return false;
                }

                // Without enforcement the job switches to Alternate, with the color set id read
                // from supply info.
                currentPrintOptions.ColorType = ColorType.Alternate;
                currentPrintOptions.AlternateColorSetId = CartridgeColorSetHelper.GetColorSetIdFromSupplyInfo(supplyInfo, this.SelectedPrinter.DriverName);
            }
            else
            {
                currentPrintOptions.ColorType = ColorType;
            }

            // The design's own AlternateColorId replaces the set id from supply info when
            // UseAlternateColorSet allows it; the Guid constructor throws FormatException on a
            // malformed string.
            if (AlternateColorHelper.UseAlternateColorSet(currentPrintOptions.ColorType, this.LabelDesignFile.AlternateColorId))
                currentPrintOptions.AlternateColorSetId = new Guid(this.LabelDesignFile.AlternateColorId);

            // Supply-saver jobs ignore the horizontal and vertical print offsets.
            if (currentPrintOptions.SupplySaver)
            {
                currentPrintOptions.PrintAdjustmentHorizontal = 0;
                currentPrintOptions.PrintAdjustmentVertical = 0;
            }

            // The printer type is found by driver name; when none is found, ColorQuality is left
            // unchanged.
            var printerType = CustomLocatorExtension.GetPartsDatabase(BWServiceLocator.Current).GetPrinterTypeInfoByName(currentPrintOptions.SelectedPrinter?.PrinterInfo.DriverName);
            if (printerType != null)
            {
                var isContinuous = currentPrintOptions.SupplySaver ? this.InstalledPart.IsContinuous : this.PrintOptions.LabelPartInfo.IsContinuous;
                var canPrintDieCuts = PrinterSpecificInfoDataBase.Instance.CanPrintFullColorOnDieCuts(printerType.Name);
                // ColorQuality is kept only for a full-color printer when die cuts are allowed or
                // the part is continuous; for example, a die-cut part on a printer not allowed to
                // print full color on die cuts gives 0.
                currentPrintOptions.ColorQuality = printerType.CanPrintFullColor && ((canPrintDieCuts) || isContinuous) ? currentPrintOptions.ColorQuality : 0;
            }

            var printerName = currentPrintOptions.SelectedPrinter?.PrinterInfo.DriverName;
            // For the printer family matched here, duplicate data reuses the first region as side
            // 2; otherwise the last region is assigned, and only when side 2 has no reference yet.
            if (currentPrintOptions.DuplicateDataOnSecondSide && printerName.IsBBP72FamilyPrinter())
            {
                this.PrintRegion.Side2RegionReference = this.UDFDesign.Regions.First();
            }
            else if (this.PrintRegion.Side2RegionReference == null)
            {
                this.PrintRegion.Side2RegionReference = this.UDFDesign.Regions.Last();
            }

            // Colors outside the chosen alternate set need confirmation; the cast to bool? lets
            // Invoke return the answer, and No or a null answer cancels the job.
            if (AlternateColorHelper.PrinterSupportsAlternateColorSets(this.SelectedPrinter.DriverName) && currentPrintOptions.ColorType == ColorType.Alternate)
            {
                if (currentPrintOptions.AlternateColorSetId != null)
                {
                    if (this.PrintRegion.RegionContainsUnsupportedColors(currentPrintOptions.AlternateColorSetId.Value, true))
                    {
                        string message = string.Format(CultureInfo.CurrentCulture, Properties.Resources.InkCartridge_PrintJobWarning, Properties.Resources.CartridgeName_J20_CMY);
                        var result = this.Dispatcher.Invoke(() => (bool?)(_messageService.Show(null, message, Properties.Resources.InkCartridge_PrintColorMismatch, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes));
                        if (result == null || result == false)
                            return false;
                    }
                }
            }

            if (this.SelectedPrinter.IsPrintToFilePrinter())
            {
                // The path is chosen on the UI thread. A path error raises its event args; a plain
                // cancel returns without one.
                var (pathSelected, cancelArgs) = this.Dispatcher.Invoke(() => this.SetPrintToFilePath());
                if (!pathSelected)
                {
                    if (cancelArgs != null)
                        this.RaiseEvent(cancelArgs);

                    return false;
                }
            }

            // The processor is created only after every check has passed. It is kept in a field
            // because DoPrintDriver prints through _printProcessor.
            this._printProcessor = PrintProcessorFactory.CreateProcessor(this.PrintRegion, currentPrinter);

            // The low-memory flag is copied only for this driver with a Type1 direct processor,
            // and only when both supply values are present.
            if (PrintEngine.Printing.Common.IsSyranexJ7300Printer(currentPrintOptions.SelectedPrinter) &&
                this._printProcessor is Type1DirectPrintProcessor &&
                supplyInfo != null && biDiInfo != null)
            {
                this._printProcessor.PrinterLowMemoryThresholdExceeded = ((piclBidirectionalInfo)biDiInfo).PrinterLowMemoryThresholdExceeded;
            }

            // Completion handling is attached before any PrintAsync call below.
            this.SetUpPrintProcessorCompletedOperation(this._printProcessor, currentPrintOptions);

            // Counter history is recorded and counters advance before the job is sent, so they
            // have already moved if sending fails later in this method.
            if (this.PrintOptions.HasCounter && !this.IsReprintingCounterLabels)
            {
                this._counterHistoryManager.AddCounterFileHistoryItem(this.LabelDesignFile, this.UDFDesign, PrintOptions.LabelPartInfo, this.PrintRange.StartLabel, this.PrintRange.EndLabel);

                CounterPrintingHelper.MoveCounterToNextValuesAfterPrint(
                    UDFDesign.GetDataSchemes(s => s.DataAdapter is SerializedCounterDataAdapter),
                    PrintRange.StartLabel,
                    PrintRange.EndLabel);
            }

            if (this._printProcessor.PrintProcessorType == PrintProcessorType.Direct)
            {
                try
                {
                    if (this.UseDefaultPrintingDialogs)
                    {
                        // First pass: the job goes through DoPrintDriver right away unless the
                        // second-stage window is visible.
                        this.Dispatcher.Invoke(() =>
                        {
                            if (_secondStageWindow?.IsVisible != true)
                                this.DoPrintDriver(showPrintPopup, currentPrintOptions);
                        });

                        if (this._printProcessor is Type1DirectPrintProcessor p)
                        {
                            // A low-memory printer ends the job: the error is logged and the
                            // carousel is told the job completed, and false is returned.
                            if (PrintEngine.Printing.Common.IsSyranexJ7300Printer(currentPrintOptions.SelectedPrinter) &&
                                p.PrinterLowMemoryThresholdExceeded)
                            {
                                this._logger.Error(Properties.Resources.PrintPage_PrinterLowMemoryThresholdExceeded);
                                this.Dispatcher.Invoke(() => CarouselScrollHelper.PrintJobCompleted(p, this.MainPrintDesignFile));
                                return false;
                            }

                            if (PrintEngine.Printing.Common.IsBradyi7500Printer(currentPrintOptions.SelectedPrinter))
                            {
                                // Removing the handler before adding it keeps a single
                                // subscription when this processor is prepared more than once.
                                currentPrintOptions.FlowControlResetTimeoutSeconds = _commonSettings.I7500PrinterFlowControlResetTimeoutSeconds;
                                this.OnPiclRecordsAvailable -= p.MapPiclPropertiesToPrintProcessor;
                                this.OnPiclRecordsAvailable += p.MapPiclPropertiesToPrintProcessor;
                            }
                        }

                        var performDirectPrintingAction = new Action(delegate { DoPrintDriver(showPrintPopup, currentPrintOptions); });
                        // Second pass: when the second-stage window is visible, the deferred
                        // DoPrintDriver call runs now.
                        this.Dispatcher.Invoke(() =>
                        {
                            if (this._secondStageWindow?.IsVisible == true)
                            {
                                performDirectPrintingAction.Invoke();
                            }
                        });

                        setDirectPrintReady = true;
                    }
                    else
                    {
                        // Without default dialogs, PrintAsync runs on the current thread and
                        // DoPrint returns false.
                        this._printProcessor.PrintAsync(currentPrintOptions, this.PrintRegion);
                    }
                }
                catch (Exception exception)
                {
                    // The failure is logged and reported, and execution then falls through to
                    // OnPrinting and analytics.
                    this._logger.Fatal("Direct Print Exception : " + exception);
                    this.Dispatcher.Invoke(() =>
                    {
                        this._messageService.ShowErrorWithDynamicButton(null, Properties.Resources.Error_PrintingFailed, TORVOVO.Presentation.Properties.Resources.UnhandledException_ViewLogFiles, this.ViewLogsClick, Properties.Resources.HighPerformancePrintingFailed_Exception);
                    });
                }
            }
            else
            {
                // Non-direct processors send the options through the driver path, on the UI thread.
                this.Dispatcher.Invoke(() => this.DoPrintDriver(showPrintPopup, currentPrintOptions));
            }

            // These run for every path that reaches the end, including a caught direct-print
            // exception.
            this.OnPrinting();
            this.TrackAnalyticEvents();
            return setDirectPrintReady;
        }

        /// <summary>
        /// Sets the endofjoboption of double-sided printjob
        /// I-3300 printer: If second side starts with label gap select priority option "cut at start of label" otherwise "cut at end of last label".
        /// </summary>
        /// <param name="printOptions">printOptions</param>
        /// <param name="printer">The printer</param>
        private void SetEndOfJobOptionForDoubleSidedPrint(PrintEngine.Printing.PrintOptions printOptions, PrintEngine.PrinterServices.IPrinter printer)
        {
            // Null options give a null part, so nothing is changed.
            LabelPartInfo labelPart = printOptions?.LabelPartInfo;

            // Only the matched printer with a double-sided part is affected: Front gets
            // CutAtStart, and any other side gets CutAtEnd.
            if (printer != null && labelPart != null && PrintEngine.Printing.Common.IsBradyi3300Printer(printer) && labelPart.IsDoubleSided && labelPart.IsDoubleSided)
            {
                if (printOptions.SideToPrint == PrintEngine.Printing.SideToPrint.Front)
                {
                    printOptions.EndOfJobCutOption = PrintEngine.Common.EndOfJobCutOption.CutAtStart;
                }
                else
                {
                    printOptions.EndOfJobCutOption = PrintEngine.Common.EndOfJobCutOption.CutAtEnd;
                }
            }
        }

        /// <summary>
        /// Gets the current printer
        /// </summary>
        /// <returns>The printer</returns>
        private IPrinter GetCurrentPrinter()
        {
            // The printer is looked up by the selected name. For print-to-file, a missing printer
            // is built from the driver of the printer matching the design's printer name and
            // driver.
            var currentPrinter = this._printerServices.GetPrinterByName(this.SelectedPrinter.PrinterName);
            if (currentPrinter == null && this.SelectedPrinter.IsPrintToFilePrinter())
            {
                // PrintersSource is searched on the UI thread.
                var printerComboBoxModel = this.Dispatcher.Invoke(() => this.PrintersSource.FindMatchingPrinter(this.LabelDesignFile.PrinterName, this.LabelDesignFile.PrinterDriverName, false));
                currentPrinter = this._printerServices.CreateDirectPrinterFromDriverName(printerComboBoxModel.DriverName);
            }
            else if (currentPrinter == null)
            {
                // Other missing printers are logged and reported to DoPrint as null.
                ProxyLogger.Instance.Debug($"Cannot Print To to {this.SelectedPrinter.PrinterName} since IPrinter is null");
                return null;
            }

            return currentPrinter;
        }

        /// <summary>
        /// Gets information about the printer supplies
        /// </summary>
        /// <param name="printer">The printer</param>
        /// <returns>Information about the printer supplies</returns>
        private SupplyInfo GetSupplyInfo(IPrinter printer)
        {
            var info = this._printerServices.GetSupplyInfoFromPrinter(this.SelectedPrinter.PrinterName, true, true);
            // When the job is stored on the matching printer, the label part is replaced by
            // PrintOptions.LabelPartInfo, and tape color, ribbon and cut capability are kept; null
            // info is returned unchanged.
            if (info != null && this.StorePrintJobOnPrinter && printer.PrinterInfo.DriverName.IsBradyi7500Printer())
            {
                info = new SupplyInfo(this.PrintOptions.LabelPartInfo, info.TapeColor, info.RibbonInfo, info.CutCapability);
            }

            return info;
        }

        /// <summary>
        /// Determines whether the printer and printjob are compatible with cut commands
        /// </summary>
        /// <param name="info">Information about the printer supplies</param>
        /// <returns>Whether the print job has errors</returns>
        private bool IsCutEntitiesError(SupplyInfo info)
        {
            // Without supply info the capability counts as FullNoCutEntity, so a region with cut
            // entities is rejected when the printer reports nothing.
            var supplyInfoCutCapability = info?.CutCapability ?? ECutCapability.FullNoCutEntity;
            if (this.PrintRegion.ContainsCutEntities() && supplyInfoCutCapability != ECutCapability.FullSupportsCutEntity)
            {
                this.Dispatcher.Invoke(() =>
                {
                    this._uiService.ShowError(Properties.Resources.PrintControl_CutObjectsError_MessageBody, Properties.Resources.PrintControl_CutObjectsError_MessageHeader);
                });

                return true;
            }

            return false;
        }

        /// <summary>
        /// Initializes print options from the common settings
        /// </summary>
        private void GetPrintOptionsFromCommonSettings()
        {
            if (this._commonSettings != null)
            {
                // Loading from storage first picks up settings saved since the last print.
                this._commonSettings.LoadFromStorage();
                this.PrintOptions.MirrorPrint = this._commonSettings.IsMirrored;
                // Rotation is applied only when the driver allows 180-degree rotation; otherwise
                // it is forced off.
                this.PrintOptions.Rotate180 = this.Is180Rotatable(this.SelectedPrinter?.DriverName) ? this._commonSettings.IsRotated180 : false;
                // The stored cut option applies only when every condition holds: cut options are
                // loaded, the label is not too small, the current option is not CutAtEnd, the
                // color type is neither Full nor Standard, and the design has no cut entities.
                if (this.LoadCutOptions && !this.IsCutAtEndOfJobSinceLabelTooSmall && this.PrintOptions.EndOfJobCutOption != EndOfJobCutOption.CutAtEnd && this.ColorType != ColorType.Full && this.ColorType != ColorType.Standard && !this.LabelDesignFile.UDFDesign.HasAnyCutEntities())
                {
                    this.PrintOptions.EndOfJobCutOption = this._commonSettings.EndOfJobCutOption;
                }

                this.PrintOptions.ColorQuality = this._commonSettings.ColorQuality;
            }
        }

        /// <summary>
        /// Sends the print job through the print processor and, when requested, raises the printing popup event.
        /// </summary>
        /// <param name="showPrintPopup">Whether to show the guide popup after printing</param>
        /// <param name="currentPrintOptions">The print options</param>
        /// <summary>
        /// Asks where a print-to-file job goes. Returns whether a valid path was chosen, and the
        /// error to raise when the chosen path is not valid (null when the user cancelled).
        /// </summary>
        private (bool, PrintToFileErrorEventArgs) SetPrintToFilePath()
        {
            var printOptions = this.PrintOptions;
            // A local copy of the reference is passed by ref, so if the helper assigns a new
            // object, the control's PrintOptions still points to the old one.
            bool pathSelected = Helpers.PrintToFileHelper.GetPrintToFilePrinterPRNFilename(ref printOptions, this._commonSettings, out PrintToFileErrorEventArgs errorEvent);
            return (pathSelected, errorEvent);
        }

        private void DoPrintDriver(bool showPrintPopup, PrintOptions currentPrintOptions)
        {
            // Each failure shows its own message and returns early, so on failure the spinner is
            // not disposed and the popup is not raised.
            try
            {
                this._printProcessor.PrintAsync(currentPrintOptions, this.PrintRegion);
            }
            catch (PrintingCanceledException exception)
            {
                this._logger.Debug(exception);
                this._messageService.ShowErrorWithDynamicButton(null, Properties.Resources.PrintPage_GenericFailedToPrintMessage, TORVOVO.Presentation.Properties.Resources.UnhandledException_ViewLogFiles, this.ViewLogsClick, Properties.Resources.PrintPage_FailedToPrint);
                return;
            }
            catch (FileNotFoundException exception)
            {
                this._logger.Error(exception);
                this._messageService.ShowErrorWithDynamicButton(null, Properties.Resources.PrintPage_CheckDriverFailedToPrintMessage, TORVOVO.Presentation.Properties.Resources.UnhandledException_ViewLogFiles, this.ViewLogsClick, Properties.Resources.PrintPage_FailedToPrint);
                return;
            }
            catch (Exception exception)
            {
                this._logger.Fatal(exception);
                this._messageService.ShowErrorWithDynamicButton(null, Properties.Resources.PrintPage_GenericFailedToPrintMessage, TORVOVO.Presentation.Properties.Resources.UnhandledException_ViewLogFiles, this.ViewLogsClick, Properties.Resources.PrintPage_FailedToPrint);
                return;
            }

            // On success the spinner is disposed and, when requested, the popup event carries the
            // processor that took the job.
            this._printSpinner.Dispose();
            if (showPrintPopup)
            {
                var e = new ShowPrintingPopupEventArgs(ShowPrintingPopupEvent, this._printProcessor);
                this.RaiseEvent(e);
            }
        }
    }
}
