/*
 * Public and private members of the print control that load a label design into it, pick and map
 * the printer, and react when the selected printer changes. UpdateControl is the main entry point:
 * it suspends property-change handling, stores the design and print settings, reconciles the
 * selected printer with the printer mapped for the file, and then calls the six-argument
 * UpdateControl overload. OnSelectedPrinterStateChanged handles later printer changes and
 * refreshes the control through that same overload. Two flags,
 * _updatePrinterMappingsOnSelectedPrinterChanged and
 * _resetPrintAdjustmentsOnSelectedPrinterChanged, are cleared around code-driven printer changes
 * and restored afterwards. Other members build print ranges, counter and reprint labels, the list
 * of entities the printer cannot print, print-quality choices and overlay or focus behaviour.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TORVOVO.Common.Components.Commands;
using TORVOVO.Common.Components.Controls.PrintControl;
using TORVOVO.Common.Components.Extensions;
using TORVOVO.Core;
using TORVOVO.Presentation;
using TORVOVO.Presentation.Controls.ProgressBar_Control;
using TORVOVO.Presentation.Helpers;
using TORVOVO.Core.Application;
using TORVOVO.ShellAppCommunication.AddInView.V4.DataStructures;
using PrintEngine.Common;
using PrintEngine.LabelEditor;
using PrintEngine.LabelPartsDB;
using PrintEngine.Printing;
using PrintEngine.PrinterServices;
using PrinterStatus = TORVOVO.Presentation.PrinterStatus;
using PrintEngine.Renderers;
using TORVOVO.Common.Components.AEPPSupport;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// A control that supports printing tape.
    /// </summary>
    public partial class PrintControl : VELMENIXUserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Updates the control with the given label design file and print settings.
        /// </summary>
        /// <param name="labelFile">The current label design file to print.</param><param name="printOptions">Properties that are used to determine the flow of printing.</param><param name="printRegion">The region to print.</param><param name="printableLabelsCount">The actual labels to print.</param><param name="selectedLabelsList">The selected labels to print.</param>
        public void UpdateControl(LabelDesignFile labelFile, PrintOptions printOptions, PrintEngine.UDF.Region printRegion, int printableLabelsCount, List<int> selectedLabelsList, double minLabelLength, double maxLabelLength, Func<bool> beforePrintAction = null, bool isLayoutAcrossTerminalStripZones = false)
        {
            // The updating flag is raised before the try block, and the finally block lowers it
            // again even when a step below throws.
            this.IsUpdatingPrintControl = true;
            this.IsLayoutAcrossTerminalStripZones = isLayoutAcrossTerminalStripZones;
            this.BeforePrintAction = beforePrintAction;

            // Handlers are detached so the many property assignments below do not each start
            // change handling. They are reattached in the finally block.
            RemovePropertyChangedHandlers();

            try
            {
                this.MinLabelLength = minLabelLength;
                this.MaxLabelLength = maxLabelLength;
                this.LabelDesignFile = labelFile;
                this.PrintOptions = printOptions;
                this.PrintRegion = printRegion;
                this.ColorType = labelFile.PartInfo.ColorType;
                this.PrintableLabelsCount = printableLabelsCount;
                this.SelectedLabelsList = selectedLabelsList;
                // These are the printer name and driver saved for this file, which may differ from
                // the file's own printer.
                var mappedPrinterName = labelFile.GetMappedPrinterName();
                var mappedPrinterDriverName = labelFile.GetMappedPrinterDriverName();
                // The design's creation date, turned into a long, keys the cache of the last print
                // mode used for each design. A null entry is added once so later lookups for this
                // design find a key.
                _currentDesignFileHash = this.LabelDesignFile.CreateDate.ToBinary();
                if (!_designFileLastPrintModeOptXref.ContainsKey(_currentDesignFileHash))
                {
                    _designFileLastPrintModeOptXref.Add(_currentDesignFileHash, null);
                }

                // A print-to-file printer stays selected, because its own name replaces the file's
                // mapped name in the comparison below.
                if (SelectedPrinter != null && SelectedPrinter.IsPrintToFilePrinter())
                {
                    mappedPrinterName = SelectedPrinter.PrinterName;
                }

                // The printer is reselected only when nothing is selected or the selected name
                // differs from the mapped one.
                if (SelectedPrinter == null || SelectedPrinter.PrinterName != mappedPrinterName)
                {
                    // Only physical printers are allowed, plus online non-Syranex printers when
                    // the selector shows them.
                    var allowedPrinterTypes = PrintersSource.PrintersList.Where(x => x.PrinterGroupId == PrinterComboBoxGroup.Physical).ToList();
                    if (SelectPrinterControl.ShowNonSyranexOnlinePrinters)
                    {
                        allowedPrinterTypes.AddRange(PrintersSource.PrintersList.Where(x => x.PrinterGroupId == PrinterComboBoxGroup.OnlineNonSyranex));
                    }
                    
                    var matchingPrinter = PrintersSource.FindMatchingPrinter(mappedPrinterName, mappedPrinterDriverName, false);
                    // A saved printer whose driver is outside the physical group (or the online
                    // non-Syranex group when those are shown) is replaced with an empty model, which
                    // shows the printer-level error below.
                    if(!allowedPrinterTypes.Any(p=>p.DriverName == matchingPrinter.DriverName))
                    {
                        matchingPrinter = new PrinterComboBoxModel();
                    }

                    if (!Equals(matchingPrinter, SelectedPrinter))
                    {
                        this._resetPrintAdjustmentsOnSelectedPrinterChanged = false;
                        this._updatePrinterMappingsOnSelectedPrinterChanged = false;
                        this.SelectedPrinter = matchingPrinter;

                        this._updatePrinterMappingsOnSelectedPrinterChanged = true;
                        this._resetPrintAdjustmentsOnSelectedPrinterChanged = true;
                        // In this branch the printer shown is not the one selected before, so the
                        // printer-level error state is raised and its bound properties are
                        // refreshed.
                        _hasPrinterSelectionError = true;
                        NotifyPropertyChanged(nameof(PrinterLevelErrorVisibility));
                        NotifyPropertyChanged(nameof(PrinterLevelErrorMessage));
                    }
                    else
                    {
                        // The matched printer is already selected, so the error state is cleared.
                        this._analyticsService.TrackEvent("Print page. Default printer displayed", "From file printer");
                        _hasPrinterSelectionError = false;
                        NotifyPropertyChanged(nameof(PrinterLevelErrorVisibility));
                        NotifyPropertyChanged(nameof(PrinterLevelErrorMessage));
                    }
                }

                AutoDiscoveredPrinterInfoVisibility = GetAutoDiscoveredPrinterInfoVisibility();

                // We need to update the mappings here because we break the notification chain above by setting _updatePrinterMappingsOnSelectedPrinterChanged
                if (this.SelectedPrinter?.PrinterName != labelFile.PrinterName)
                {
                    PrinterNameMappingUtility.UpdateFileMapping(labelFile.FilePath , this.SelectedPrinter?.PrinterName, this.SelectedPrinter?.DriverName, null);
                }
                else
                {
                    PrinterNameMappingUtility.RemoveFileMapping(labelFile.FilePath, null);
                }

                // The print-to-file option is set for the current file before the overload is
                // called with false.
                this.PrintersSource.SetPrintToFileOptionForFile(this.LabelDesignFile);
                // If the selected printer is not available, the printer list is refreshed.
                if(this.SelectedPrinter.Status != PrinterStatus.IsAvailable) PrintersSource.RefreshSource();
                this.UpdateControl(labelFile, printOptions, printRegion, printableLabelsCount, selectedLabelsList, false);
            }
            finally
            {
                AddPropertyChangedHandlers();
                this.IsUpdatingPrintControl = false;
            }
        }

        public void ShowPrinterListLoadingOverlay()
        {
            // The overlay is created when a selected printer is available, or when no overlay
            // exists yet. The && is evaluated before the ||.
            if (SelectedPrinter != null && SelectedPrinter.Status == PrinterStatus.IsAvailable || PrintersListLoadingOverlay == null)
            {
                 // The overlay is owned by the main window handle and shows a centred circular
                 // progress bar with the "getting printer info" text.
                 PrintersListLoadingOverlay = new SplashScreenHelper(ApplicationBase.MainWindowHandleForSingleton);
                PrintersListLoadingOverlay.Show(() => CenteredCircularProgressBar.Create(Properties.Resources.PrintControl_GettingPrinterInfo), 0, true);
                IsShowSplashScreenHelper = true;
            }
        }

        /// <summary>
        /// Selects the first available printer named by the stored part adjustments for the label's
        /// part, trying the adjustments in ascending Priority order.
        /// </summary>
        public void SelectPrinterBasedOnPartAdjustmentPriority(LabelDesignFile labelFile) 
        {
            var customPartsDb = TORVOVO.Core.BWServiceLocator.Current.GetCustomPartsDatabase();
            // Returns without changes when no custom parts database is available.
            if (customPartsDb == null)
                return;

            var labelPartName = labelFile.PartInfo.Name;
            // The part name is cut at the first Y-number delimiter and then at the first
            // catalog-id delimiter. For example, a base, a delimiter and a suffix become just the
            // base, which is then compared with PartName.
            if (labelPartName.Contains(YNumberDelimiter))
            {
                labelPartName = labelPartName.Remove(labelPartName.IndexOf(YNumberDelimiter, StringComparison.OrdinalIgnoreCase));
            }
            if(labelPartName.Contains(CatalogIdNumberDelimiter))
            {
                labelPartName = labelPartName.Remove(labelPartName.IndexOf(CatalogIdNumberDelimiter, StringComparison.OrdinalIgnoreCase));
            }

            // An adjustment must match both the part id and the trimmed name.
            var partMatchedAdjustments =  customPartsDb.StandardPartsAdjustments
                 .Where(a => a.PartId == labelFile.PartInfo.Id && a.PartName == labelPartName)
                 .OrderBy(b => b.Priority);

            if (!partMatchedAdjustments.Any())
                return;

            // This query is lazy, so it is evaluated again for each adjustment in the loop.
            var availablePrinters = PrintersSource.PrintersList.Where(x => x.Status == PrinterStatus.IsAvailable);
            if (!availablePrinters.Any())
                return;

            foreach (var selectedPartAdjustment in partMatchedAdjustments)
            {
                // DriverName is also include while comparing because the print adjustment driver name loaded from DB is sometimes a physical printer name
                var matchedAvailablePrinter = availablePrinters.FirstOrDefault(p => p.PrinterName == selectedPartAdjustment.PrinterName || p.DriverName == selectedPartAdjustment.PrinterName);

                if (matchedAvailablePrinter != null)
                {
                    // The file's printer name is set to the match even when that printer is
                    // already selected. In that case the loop stops with no further change.
                    labelFile.PrinterName = matchedAvailablePrinter.PrinterName;
                    if (Equals(matchedAvailablePrinter, SelectedPrinter))
                        break;

                    // As in UpdateControl, the flags are cleared so this assignment does not
                    // trigger the handler's mapping update.
                    this._resetPrintAdjustmentsOnSelectedPrinterChanged = false;
                    this._updatePrinterMappingsOnSelectedPrinterChanged = false;
                    this.SelectedPrinter = matchedAvailablePrinter;
                    this._updatePrinterMappingsOnSelectedPrinterChanged = true;
                    this._resetPrintAdjustmentsOnSelectedPrinterChanged = true;

                    break;
                }
            }
            // This event is recorded after the loop whenever neither early return was taken,
            // whether or not a printer matched.
            this._analyticsService.TrackEvent("Print page. Default printer displayed", "No printer available");
        }

        /// <summary>
        /// Updates the control because of a print action using the current print settings.
        /// </summary>
        public void UpdateControlForPrint(LabelDesignFile labelFile, int printableLabelsCount)
        {
            // The stored options, region, selection and length limits are reused.
            // beforePrintAction and isLayoutAcrossTerminalStripZones take their defaults, so this
            // call resets BeforePrintAction to null and the terminal-strip flag to false.
            UpdateControl(labelFile, this.PrintOptions, this.PrintRegion, printableLabelsCount, this.SelectedLabelsList, this.MinLabelLength, this.MaxLabelLength);
        }

        public void SetPrintRange(ReversablePrintRange printRange)
        {
            // Only the start and end are copied into the existing PrintRange object. Other
            // settings of the argument are ignored.
            this.PrintRange.StartLabel = printRange.StartLabel;
            this.PrintRange.EndLabel = printRange.EndLabel;
        }

        public void ForceTriggerPrinting()
        {
            // The click handler runs with a null sender and null event arguments.
            OnPrintButtonClick(null, null);
        }

        public void SetPrintRangeBasedInCounterLabelNumber(int numberOfLabels)
        {
            try
            {
                // Zero or a negative count leaves everything unchanged.
                if (numberOfLabels <= 0)
                    return;
            
                // The clone keeps the current range settings; only its start and end are rewritten
                // below.
                var previousPrintRange = this.PrintRange.Clone();
                // Labels are created for the requested count, starting from the current
                // _numberOfLabels. The counters are then renumbered from 1. For a count of 5 the
                // range becomes labels 1 to 5.
                CounterPrintingHelper.CreateNewLabels(numberOfLabels, _numberOfLabels, this.UDFDesign);
                var updatedPrintRegion = _counterHelper.UpdateCountersInLabels(this.UDFDesign, this.PrintRegion, numberOfLabels, 1);
                this.PrintRegion = updatedPrintRegion;
                previousPrintRange.StartLabel = 1;
                previousPrintRange.EndLabel = numberOfLabels;
                this.SetPrintRange(previousPrintRange);
            }
            catch
            {
                // Ignore
            }
        }

        public void GenerateAndShowReprintLabels(SelectedLabelsViewModel selectedLabels)
        {
            // The reprint count is the number of selected labels. The generated design replaces
            // UDFDesign, and its first region becomes the print region.
            this._numberOfReprints = selectedLabels.LabelsSelected.Count;
            var reprintDesign = CounterPrintingHelper.GenerateDesignForReprintLabels(selectedLabels);
            this.UDFDesign = reprintDesign;
            this.PrintRegion = reprintDesign.Regions.First();
            var previousPrintRange = this.PrintRange.Clone();
            // The end label is set to the number of labels in the first region, while the start
            // label is kept from the current range.
            previousPrintRange.EndLabel = reprintDesign.Regions.First().LabelContents.Count;
            this.SetPrintRange(previousPrintRange);
        }

        public void SetInitialFocus()
        {
            // This WinForms timer ticks on the UI thread. SetupFocusForScreen disables it on the
            // first tick, so focus is set once, about 750 ms after this call.
            var timer = new System.Windows.Forms.Timer { Interval = 750 };
            timer.Tick += this.SetupFocusForScreen;
            timer.Enabled = true;
        }

        public void SetUpInkCartridgeControlFromDesignContent(IEnumerable<PrintEngine.Renderers.AlternateColorSet> compatibleColorSets)
        {
            // If the direct collection of alternate sets is empty then we need to correctly report that to the InkCartridgeControl so it shows
            // the right messages and buttons.
            _enforceAlternateColorMismatches = !compatibleColorSets.Any();

            // The driver comes from the selected printer, or from the design file when no printer
            // is selected. The alternate colour set id is null when PrintOptions is null.
            SetupInkCartridgeControl(this.SelectedPrinter == null ? this.LabelDesignFile.PrinterDriverName : SelectedPrinter.DriverName, ColorType, PrintOptions?.AlternateColorSetId);
        }

        /// <summary>
        /// Builds one error state for each entity on the given label that the selected printer's
        /// engine cannot print. The list is empty when no printer or printer name is set.
        /// </summary>
        public IEnumerable<PrintEngine.LabelEditor.EntityErrorState> GetAeppUnsupportedObjects(int labelIndex)
        {
            var errorEntityStates = new List<PrintEngine.LabelEditor.EntityErrorState>();
            if(SelectedPrinter != null && SelectedPrinter.PrinterName != null)
            {
                string supportedVersion = string.Empty, supportedFonts = string.Empty;
                bool isPrintToFilePrinter = SelectedPrinter.IsPrintToFilePrinter();

                // For print-to-file printers, the engine version and fonts come only from the
                // cache.
                if (isPrintToFilePrinter)
                {
                    AEPPSupportHelper.GetCachedSupportedVersionAndFonts(SelectedPrinter.PrinterName, out supportedVersion, out supportedFonts);
                }
                else
                {
                    // For other printers, the live printer is asked for its engine info. If the
                    // printer is found but reports no AEPP info, both strings stay empty. If the
                    // printer is not found, the cached values are used.
                    var selectedPrinter = _printerServices.GetPrinterByName(SelectedPrinter.PrinterName);
                    if (selectedPrinter != null)
                    {
                        var aeppInfo = selectedPrinter.BidirectionalInfo as PrintEngine.PrinterServices.IAeppPrintEngineInfo;
                        if (aeppInfo != null)
                        {
                            supportedVersion = aeppInfo.PrintEngineVersion;
                            supportedFonts = aeppInfo.PrintEngineSupportedFonts;
                        }
                    }
                    else
                    {
                        AEPPSupportHelper.GetCachedSupportedVersionAndFonts(SelectedPrinter.PrinterName, out supportedVersion, out supportedFonts);
                    }
                }
                var unsupportedEntities = AEPPSupportHelper.GetUnsupportedEntities(this.LabelDesignFile.UDFDesign, labelIndex,
                    supportedVersion, supportedFonts, SelectedPrinter.DriverName);

                foreach (var entity in unsupportedEntities)
                {
                    // Rich text entities get the rich-text error. Every other entity type gets the
                    // geometric error.
                    var errorEntityState = new PrintEngine.LabelEditor.EntityErrorState
                    {
                        EntityId = entity.ID,
                        EntityTypeId = entity.TypeId,
                        LabelNumber = labelIndex,
                        ErrorState = entity is PrintEngine.UDF.RichTextEntity
                                    ? PrintEngine.LabelEditor.ErrorState.AeppMvUnsupportedRichTextEntity
                                    : PrintEngine.LabelEditor.ErrorState.AeppMvUnsupportedGeometricEntity
                };
                    // Poly-poly-line and group entities also get a readable name, stored in the
                    // UserFriendlyPolyPolyLineName field in both cases.
                    if (entity is PrintEngine.UDF.PolyPolyLineEntity)
                    {
                        errorEntityState.UserFriendlyPolyPolyLineName = (entity as PrintEngine.UDF.PolyPolyLineEntity).GetUserFriendlyEntityName();
                    }
                    else if (entity is PrintEngine.UDF.GroupEntity)
                    {
                        errorEntityState.UserFriendlyPolyPolyLineName = (entity as PrintEngine.UDF.GroupEntity).GetUserFriendlyEntityName();
                    }
                
                    errorEntityStates.Add(errorEntityState);
                }
            }
            return errorEntityStates;
        }

        public void GeneratePrintRanges()
        {
            // The ranges are built according to the labels-to-print mode. Printable and any value
            // not listed both use GeneratePrintRanges_Ranges.
            if (this.PrintOptions.LabelsToPrint == LabelsToPrint.All)
            {
                this.GeneratePrintRanges_AllLabels();
            }
            else if (this.PrintOptions.LabelsToPrint == LabelsToPrint.Selected)
            {
                this.GeneratePrintRanges_SelectedLabels();
            }
            else if (this.PrintOptions.LabelsToPrint == LabelsToPrint.Custom)
            {
                this.GeneratePrintRanges_CustomRanges();
            }
            else if (this.PrintOptions.LabelsToPrint == LabelsToPrint.Printable)
            {
                this.GeneratePrintRanges_Ranges();
            }
            else
            {
                this.GeneratePrintRanges_Ranges();
            }
            // The count and range strings are built only after the ranges, because they describe
            // them.
            this.GenerateTotalPrintedLabelCountString();
            this.GeneratePrintRangeString();
        }
        
        public void HidePrinterListLoadingOverlay()
        {
            if(PrintersListLoadingOverlay != null)
            {
                PrintersListLoadingOverlay.Dispose();
                IsShowSplashScreenHelper = false;
                // The cursor is reset only if it is still the wait cursor, so any other override
                // is left in place.
                if (Mouse.OverrideCursor == System.Windows.Input.Cursors.Wait)
                {
                    Mouse.OverrideCursor = null;
                }
            }
        }

        private void DisableLowerPrintHeadCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var isChecked = new CheckBox();
            // The checkbox is read from the layout that matches the tape's output orientation.
            if (this.LabelPartTape.OutputOrientation == PrintEngine.LabelPartsDB.LabelOutputOrientation.Landscape)
                isChecked = printControlLandscape.LowerPrintHeadDisabled;
            else
                isChecked = printControlPortrait.LowerPrintHeadDisabled;

            // The value is saved to common settings and then copied into PrintOptions.
            if (isChecked.IsChecked != null)
                _commonSettings.LowerPrintHeadCheckboxChecked = isChecked.IsChecked.Value;

            _commonSettings.SaveToStorage();
            this.PrintOptions.IsLowerPrintHeadDisabled = isChecked.IsChecked.Value;
        }

        /// <summary>
        /// Raises the Printing event.
        /// </summary>
        private void OnPrinting()
        {
            // The check skips raising the event when nothing has subscribed.
            if (this.Printing != null)
            {
                this.Printing(this, System.EventArgs.Empty);
            }
        }

        private void OnSelectedPrinterStateChanged(object sender, RoutedEventArgs e)
        {
            var psArgs = (PrinterStateChangedEventArgs)e;
            if (psArgs == null)
            {
                return;
            }

            // When no printer comes with the event, the control is only refreshed.
            if (psArgs.Printer == null)
            {
                this.UpdateControl(this.LabelDesignFile, this.PrintOptions, this.PrintRegion, this.PrintableLabelsCount, this.SelectedLabelsList, true);
                return;
            }

            if (psArgs.StateChangeAction == PrinterStateChangedEventArgs.Action.Selected)
            {
                if (this.LabelDesignFile != null)
                {
                    // The file's printer mapping is written only when the file names a different
                    // printer, mapping updates are enabled, and either the new printer has no
                    // driver name or the current selection's driver is set and is not "Print to
                    // File". In every other case the mapping is removed.
                    if (this.LabelDesignFile.PrinterName != psArgs.Printer.PrinterName && this._updatePrinterMappingsOnSelectedPrinterChanged
                        && (psArgs.Printer.DriverName == null || (this._selectedPrinter != null && this._selectedPrinter.DriverName != null && !this._selectedPrinter.DriverName.Equals("Print to File"))))
                    {
                        PrinterMappingExtensions.UpdatePrinterMapping(this.LabelDesignFile, psArgs.Printer.PrinterName, psArgs.Printer.DriverName);
                    }
                    else
                    {
                        PrinterMappingExtensions.RemovePrinterMapping(this.LabelDesignFile);
                    }
                }

                // Print adjustments are updated only for a selection. Other state changes only
                // refresh the info button and the control.
                this.UpdatePrintAdjustmentsForSelectedPrinter();
            }

            UpdatePrinterInfoButtonVisibility(psArgs.Printer);

            this.UpdateControl(this.LabelDesignFile, this.PrintOptions, this.PrintRegion, this.PrintableLabelsCount, this.SelectedLabelsList, true);
        }

        private void SetupFocusForScreen(object sender, System.EventArgs e)
        {
            // Focus goes to the print button. Then the timer that raised this tick is stopped, so
            // it runs only once.
            this.printButton.Focus();

            var timer = sender as System.Windows.Forms.Timer;

            if (timer != null)
                timer.Enabled = false;
        }

        /// <summary>
        /// Callback for the unit dependency property: the new value is copied into UnitOfMeasure.
        /// </summary>
        private static void UnitPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PrintControl)d).UnitOfMeasure = (PrintEngine.LabelEditor.RulerUnit)e.NewValue;
        }

        private IEnumerable<PrinterComboBoxModel> GetPrintersList(IEnumerable<PrinterComboBoxModel> printers)
        {
            // The input is copied into a new list, so removing printers does not change the
            // caller's sequence. Printers that have a Windows driver are removed unless
            // DontRemovePrintersThatHaveWindowsDriver is set.
            var filteredPrinters = printers.ToList();
            if (!this.DontRemovePrintersThatHaveWindowsDriver)
            {
                FilteringPrinters.RemovePrintersThatHaveWindowsDriver(filteredPrinters);
            }
            return filteredPrinters;
        }

        /// <summary>
        /// The portrait and landscape layouts each have an info button, and both are always set to
        /// the same visibility.
        /// </summary>
        private void UpdatePrinterInfoButtonVisibility(PrinterComboBoxModel selectedPrinter)
        {
            if (selectedPrinter == null || _printerServices == null)
            {
                printControlPortrait.printerSelectionControl.PrinterInfoButton.Visibility = System.Windows.Visibility.Hidden;
                printControlLandscape.printerSelectionControl.PrinterInfoButton.Visibility = System.Windows.Visibility.Hidden;

                return;
            }

            // The button is shown only for printers that printer services can monitor.
            if (_printerServices.CanThisPrinterBeMonitored(selectedPrinter.PrinterName))
            {
                printControlLandscape.printerSelectionControl.PrinterInfoButton.Visibility = System.Windows.Visibility.Visible;
                printControlPortrait.printerSelectionControl.PrinterInfoButton.Visibility = System.Windows.Visibility.Visible;
                // The names are pushed to the buttons only when both have a model, so neither
                // layout shows different data from the other.
                if (printControlLandscape.printerSelectionControl.PrinterInfoButton.ViewModel?.Model != null
                    && printControlPortrait.printerSelectionControl.PrinterInfoButton.ViewModel?.Model != null)
                {
                    printControlLandscape.printerSelectionControl.PrinterInfoButton.ViewModel.Model.PrinterName = selectedPrinter.PrinterNameWithIndex;
                    printControlLandscape.printerSelectionControl.PrinterInfoButton.ViewModel.Model.PrinterDriverName = selectedPrinter.DriverName;
                    printControlPortrait.printerSelectionControl.PrinterInfoButton.ViewModel.Model.PrinterName = selectedPrinter.PrinterNameWithIndex;
                    printControlPortrait.printerSelectionControl.PrinterInfoButton.ViewModel.Model.PrinterDriverName = selectedPrinter.DriverName;
                }
            }
            else
            {
                printControlPortrait.printerSelectionControl.PrinterInfoButton.Visibility = System.Windows.Visibility.Hidden;
                printControlLandscape.printerSelectionControl.PrinterInfoButton.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        private void UpdateMappingForFile()
        {
            // Nothing is done when the printer, the file or the file's printer name is missing.
            if (this.SelectedPrinter == null || this.LabelDesignFile == null || this.LabelDesignFile.PrinterName == null)
            {
                return;
            }
            // A mapping is stored only when the selected printer differs from the file's printer.
            // When they are the same, any old mapping is removed.
            if (this.SelectedPrinter.PrinterName != this.LabelDesignFile.PrinterName)
            {
                PrinterMappingExtensions.UpdatePrinterMapping(this.LabelDesignFile, this.SelectedPrinter.PrinterName, this.SelectedPrinter.DriverName);
            }
            else
            {
                PrinterMappingExtensions.RemovePrinterMapping(this.LabelDesignFile);
            }
        }

        private void SetupInkjetPrintQualityControlFromPicl(string[] availablePrintQualityModes)
        {

            // The mode saved earlier this session for the current design, or null if this design
            // has none.
            this._designFileLastPrintModeOptXref.TryGetValue(this._currentDesignFileHash, out var sessionSavedMode);

            PrintModeOptions.Clear();

            // The options are rebuilt from the printer's modes, skipping null or empty names. A
            // null or empty array leaves the list empty.
            if (availablePrintQualityModes != null && availablePrintQualityModes.Length > 0)
            {
                foreach (var mode in availablePrintQualityModes.Where(m => !string.IsNullOrEmpty(m)))
                    PrintModeOptions.Add(new PrintModeOptionViewModel(mode));
            }

            PrintModeOptionViewModel selectedPrintMode;
            // A saved mode is matched by original name, ignoring case. If the printer no longer
            // offers it, the default is used.
            if (!string.IsNullOrEmpty(sessionSavedMode))
            {
                //Ensure it's available if it was printed before
                selectedPrintMode = PrintModeOptions.FirstOrDefault(x => string.Equals(x.OriginalPrintModeName, sessionSavedMode, StringComparison.InvariantCultureIgnoreCase)) ?? GetDefaultPrintModeOption();
            }
            else
            {
                selectedPrintMode = GetDefaultPrintModeOption();
            }

            SelectedPrintModeOption = selectedPrintMode;
        }

        /// <summary>
        /// Returns the option named "default", ignoring case, or else the first option, or else
        /// null when the list is empty. For example, ["Draft", "Default"] gives "Default", and
        /// ["Draft", "Best"] gives "Draft".
        /// </summary>
        private PrintModeOptionViewModel GetDefaultPrintModeOption()
        {
            return PrintModeOptions.FirstOrDefault(x => string.Equals(x.OriginalPrintModeName, "default", StringComparison.InvariantCultureIgnoreCase)) ??
                   PrintModeOptions.FirstOrDefault();
        }
    }
}
