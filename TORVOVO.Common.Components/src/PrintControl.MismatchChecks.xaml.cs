/*
 * Handles the print-tab side of a label control: it sends the current design to the selected
 * printer as a serialized file, rebuilds the print preview when print ranges or print options
 * change, and sets the flags that report mismatches between the design and the printer's installed
 * part, ribbon, cut capability and error status. The checks share state on the control:
 * PrintOptions, SelectedPrinter, InstalledPart, InstalledRibbon and the portrait and landscape
 * preview surfaces. The cut and ribbon-panel checks measure the job from the preview surface's
 * extent, so their answers are only current after the preview has been refreshed. The sending
 * method swaps in this job's name and print-side options and puts them back in a finally block,
 * even when sending fails.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows;
using LabelPreview;
using TORVOVO.Core;
using TORVOVO.Presentation;
using TORVOVO.Presentation.Controls.ProgressBar_Control;
using TORVOVO.Presentation.Helpers;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Logging;
using PrintEngine.BarcodeLibrary;
using PrintEngine.Common;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.LabelPartsDB;
using PrintEngine.Logging;
using PrintEngine.Printing;
using PrintEngine.PrinterServices;
using PrintEngine.PrinterServices.PICL;
using PrinterStatus = TORVOVO.Presentation.PrinterStatus;
using PrintEngine.PrinterSpecificInfo;
using PrintEngine.UDF;
using PICLSharp;
using System.IO;
using PrintEngine.BuildUDF;
using System.Windows.Automation;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for PrintControl.xaml
    /// </summary>
    public partial class PrintControl : VELMENIXUserControl, INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>
        /// Serializes the design with this job's options and hands it to a print processor. The
        /// name and side options are restored in finally. PrinterDriverName, PartInfo.Height and
        /// the header part name set here are left as they are afterwards.
        /// </summary>
        private void PrintToPrinterAsVELMENIXFile()
        {
            //save copy of print options from earlier
            SideToPrint oldSideToPrint = this.LabelDesignFile.PersistedPrintOptions.SideToPrint;
            Side2PrintType oldSide2Print = this.LabelDesignFile.PersistedPrintOptions.PrintSide2As;
            string fileName = this.LabelDesignFile.Name;
            // Becomes true only once pre-rendering has changed the contents, so the finally block
            // restores the cached contents only in that case, even though CacheLabelContents runs
            // before it on every path that gets that far.
            bool needsCacheLabelContentsRestored = false;
            var originalLabelContents = new List<LabelContentCollection>();
            var feedPanelIndexes = new List<LabelContentCollection>();
            try
            {
                this.LabelDesignFile.PrinterDriverName = SelectedPrinter.DriverName;

                //Store the current name of the design file and replace it with the name that we just previously generated
                // The document name is serialized as the file name and becomes the job name on the
                // printer. The original name is put back after sending.
                this.LabelDesignFile.Name = this.PrintOptions.DocumentName; //This name will end up being the jobname
                // The wizard's side choices replace the persisted ones only for this
                // serialization, and RefreshPrintOptionsHeader puts them into the header before
                // the file is written.
                this.LabelDesignFile.PersistedPrintOptions.SideToPrint = this.PrintOptions.SideToPrint;
                this.LabelDesignFile.PersistedPrintOptions.PrintSide2As = this.PrintOptions.PrintSide2As;

                this.LabelDesignFile.RefreshPrintOptionsHeader();

                //Store the current selected part info size 
                this.LabelDesignFile.PartInfo.Height = this.PrintOptions.LabelPartInfo.Height;

                //To be consistent with partinfo, we need to persist the partname and ynumber of the installed part to the file
                //This is particularly important in cases where Part "ABC" and Part "123" have same dimensions are you select
                //Which part in the printing wizard and part info has to reflect it.
                UpdatePartNameInLabelDesignFileHeader(this.LabelDesignFile);

                // Update the template prompt data collection order
                if (this.LabelDesignFile.IsTemplate)
                {
                    // Templates get the default prompt order before serialization, so the order
                    // travels with the file.
                    TemplateObjectHelper.AssignDefaultPromptOrderForTemplateObjects(this.LabelDesignFile.UDFDesign);
                }

                //Clear old label contents and replace with one label (this part prints as one "long label")
                // Contents are cached before pre-rendering changes them, so the design can be
                // restored after the file is written.
                this.CacheLabelContents(ref originalLabelContents, ref feedPanelIndexes);

                // && binds tighter than ||, so pre-rendering needs the database flag and either a
                // printer outside the three named models or a non-template design. For example, a
                // template on one of those three models is sent without pre-rendering, while a
                // plain design on them is pre-rendered.
                bool canPreRenderStoredJobs = PrinterSpecificInfoDataBase.Instance.GetInfo(SelectedPrinter.DriverName).CanPreRenderStoredJobs &&
                    (!PrintEngine.Printing.Common.IsBradyi3311Printer(SelectedPrinter.DriverName) &&
                     !PrintEngine.Printing.Common.IsBradyi4311Printer(SelectedPrinter.DriverName) &&
                     !PrintEngine.Printing.Common.IsBradyi5311Printer(SelectedPrinter.DriverName) ||
                     !LabelDesignFile.IsTemplate);

                this.LabelDesignFile.RefreshEmbeddedFonts();

                if (canPreRenderStoredJobs)
                {
                    this.RefreshBidi(); // Since new bidi entries have been added based on the new Label Part info
                    this.ProcessEntitiesForExportToPrinter(LabelDesignFile.FileName);
                    needsCacheLabelContentsRestored = true;
                }

                // The stream is disposed when this block ends, after the processor call returns or
                // SendToDoPrint runs.
                using (Stream file = this.LabelDesignFile.Serialize())
                {
                    // Non-template files longer than 2,000,000 bytes take the SendToDoPrint path
                    // instead. Templates go to the printer as files at any size.
                    if (file.Length <= 2000000 || this.LabelDesignFile.IsTemplate)
                    {
                        // A new processor is built on each call from the print region and the
                        // looked-up printer and kept in _printProcessor. The same wrapper becomes
                        // PrintOptions.SelectedPrinter before the job is sent.
                        var printerWrapper = this._printerServices.GetPrinterByName(this.SelectedPrinter.PrinterName);
                        _printProcessor = PrintProcessorFactory.CreateProcessor(this.PrintRegion, printerWrapper);

                        // If the factory returns no processor, nothing is sent, nothing is logged
                        // and the popup stays open.
                        if (_printProcessor != null)
                        {
                            PrintOptions.SelectedPrinter = printerWrapper;
                            _printProcessor.PrintToPrinterAsVELMENIXFile(this.PrintOptions, file);
                            DirectPrintDialogPopup.IsOpen = false;
                        }
                    }
                    else
                    {
                        ProxyLogger.Instance.Error("File too large. Storing as prn.");
                        this.SendToDoPrint();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, and the finally block still restores the
                // design's name and options.
                ProxyLogger.Instance.Error("PrintToPrinterAsVELMENIXFile error: " + this.SelectedPrinter.PrinterName + ".", ex);
            }
            finally
            {
                // Contents are restored only if pre-rendering ran, because only that step changed
                // them.
                if (needsCacheLabelContentsRestored)
                {
                    this.RestoreLabelContents(originalLabelContents, feedPanelIndexes);
                }

                //Restore original name
                this.LabelDesignFile.Name = fileName;

                //restore print options because the label is also being printed by the user directly from the dropdown menu
                this.LabelDesignFile.PersistedPrintOptions.SideToPrint = oldSideToPrint;
                this.LabelDesignFile.PersistedPrintOptions.PrintSide2As = oldSide2Print;

                // Re-run after restoring, so the header again shows the persisted side options
                // rather than this job's.
                this.LabelDesignFile.RefreshPrintOptionsHeader();
            }
        }

        //Update partname and ynumber to correspond to installed part
        //This is particularly important in cases where Part "ABC" and Part "123" have same dimensions are you select
        //Which part in the printing wizard and part info has to reflect it.
        private void UpdatePartNameInLabelDesignFileHeader(LabelDesignFile labelDesignFile)
        {
            // The installed part's YNumber comes from the printer's bidirectional info, and only a
            // piclBidirectionalInfo object supplies it. Any other info type or a missing printer
            // leaves the header untouched.
            var printerWrapper = this._printerServices.GetPrinterByName(this.SelectedPrinter.PrinterName);
            if (printerWrapper != null)
            {
                var bidiInfo = printerWrapper.BidirectionalInfo as piclBidirectionalInfo;
                if (bidiInfo != null)
                {
                    //Get YNumber of the installed part
                    var srcYNumber = bidiInfo.SubstrateYNumber;

                    //Find out if "InstallePart" matches with one of the RelatedParts in LabelDesignFile.PartInfo.
                    //InstallePart and RelatedPart are throughly unrelated to each other, but still we are doing this to figure out the PartName
                    RelatedPart relatedPart = labelDesignFile.PartInfo.RelatedParts.FirstOrDefault(p => String.Equals(p.YNumber, srcYNumber));

                    //Update PartName and Ynumber in LabelDesign file's header with the better suited PartInfo
                    LabelPartInfo partInfo = new LabelPartInfo(labelDesignFile.PartInfo);
                    // Only a related part whose YNumber equals the installed one exactly
                    // (String.Equals is ordinal and case-sensitive) updates the header. The name
                    // and YNumber go onto a new LabelPartInfo built from PartInfo, and only its
                    // basic-data XML is written, so labelDesignFile.PartInfo itself isn't assigned
                    // here.
                    if (relatedPart != null)
                    {
                        partInfo.Name = relatedPart.PartName;
                        partInfo.DefaultYNumber = relatedPart.YNumber;
                        labelDesignFile.UpdatePartInfoInHeaderData(partInfo.GetBasicDataXmlString());
                    }
                }
            }
        }

        /// <summary>
        /// Runs when a print-range setting changes. The ranges are rebuilt first, then the preview
        /// surface is fully reloaded with the installed supply, the design and the part
        /// orientation. PrintOptions_PropertyChanged, by contrast, only refreshes the existing
        /// preview.
        /// </summary>
        private void PrintRange_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //clear out old print ranges
            this.PrintOptions.PrintRanges.Clear();

            //now create the new print ranges
            GeneratePrintRanges();
            this.GeneratePrintRangeString();

            // With supply saver on but unavailable, the method stops here after the ranges are
            // rebuilt, and the preview keeps its previous content.
            if (this.PrintOptions.SupplySaver && !this.CheckIfSupplySaverAvailable(false))
            {
                return;
            }

            //When Supply saver option is either enabled or tiled
            //then Supply preview for landscape has different printoptions
            //then the individual image preview of labels that are there below the supplypreview
            //First the print options will be configured for creating supply preview, later back
            //to original option

            PrintOptions printOptions;

            // Supply-saver and tiling previews work on a clone, so LabelsToPrint can be forced to
            // AllLabels and the printer and color set without changing the user's PrintOptions. A
            // missing printer stops the update with only a debug log.
            if (HasValidSupplySaverOrTilingSettings())
            {
                var printerWrapper = this._printerServices.GetPrinterByName(this.SelectedPrinter.PrinterName);
                if (printerWrapper == null)
                {
                    ProxyLogger.Instance.Debug($"Cannot update print range options for {this.SelectedPrinter.PrinterName} since IPrinter is null");
                    return;
                }

                printOptions = PrintOptions.Clone();
                printOptions.LabelsToPrint = LabelsToPrint.AllLabels;
                printOptions.SelectedPrinter = printerWrapper;
                printOptions.ColorType = this.ColorType;
            }
            else
            {
                printOptions = PrintOptions;
            }

            //Does the printer configuration need to be updated based on supply saver action or is Screen
            //Orientation in Landscape . If yes then user Landscape printer setup
            //background color is inherited by printcontrollandscape from printcontrol
            //hence does not need to be set
            LabelOutputOrientation outputOrientation;
            // Custom parts carry their own orientation, and stocked parts get it from printer
            // services by part Id. This value feeds LoadDesign only; the landscape/portrait choice
            // below reads PrintOptions.LabelPartInfo.OutputOrientation directly.
            if (PrintOptions.LabelPartInfo.IsCustom)
            {
                outputOrientation = PrintOptions.LabelPartInfo.OutputOrientation;
            }
            else
            {
                outputOrientation = _printerServices.GetPartInfoOutputOrientation(PrintOptions.LabelPartInfo.Id);
            }

            // LoadDesign receives an empty driver name when no printer is selected.
            var driverName = SelectedPrinter?.DriverName ?? string.Empty;
            bool rigid = printOptions.LabelPartInfo.IsRigid;
            // Landscape is chosen by either the part or the control. Rigid parts still use the
            // portrait preview, so in this method the landscape preview is only used for non-rigid
            // parts.
            if (PrintOptions.LabelPartInfo.OutputOrientation == LabelOutputOrientation.Landscape ||
                this.ControlOrientation == PrintControlOrientation.Landscape)
            {
                if (!rigid)
                {
                    // Sequence rotation overrides are worked out only for designs with a counter,
                    // and before the landscape preview loads the design.
                    if (PrintOptions.HasCounter)
                    {
                        this.DetermineLandscapeSequenceRotationOverrides(UDFDesign);
                    }
                    // The preview type is set from the possibly cloned options before the
                    // installed supply and design are loaded and the preview is refreshed. The
                    // same four steps run on each of the three branches.
                    this.printControlLandscape.printPreviewLandscape.SetupPrintPreviewType(printOptions);
                    this.printControlLandscape.printPreviewLandscape.PreviewSurface.SetCurrentInstalledSupply(
                        InstalledPart, InstalledPartTapeColor, InstalledRibbon?.PanelLength ?? 0, this._nativeBiDi, printOptions, PrintRegion);
                    // Zero minimum and maximum label lengths and no terminal-strip layout are
                    // passed the same way on all three preview paths.
                    this.printControlLandscape.printPreviewLandscape.PreviewSurface.LoadDesign(UDFDesign, PrintOptions.LabelPartInfo, outputOrientation, isClearPreviousDesign: true, minLabelLength: 0, maxLabelLength: 0, isLayoutAcrossTerminalStripZones: false, driverName);
                    this.printControlLandscape.printPreviewLandscape.PreviewSurface.RefreshPreview(printOptions, IsDisplaySide2Preview);
                }
                else
                {
                    this.printControlPortrait.printPreviewPortrait.SetupPrintPreviewType(printOptions);
                    this.printControlPortrait.printPreviewPortrait.PreviewSurface.SetCurrentInstalledSupply(
                        InstalledPart, InstalledPartTapeColor, InstalledRibbon?.PanelLength ?? 0, this._nativeBiDi, printOptions, PrintRegion);
                    this.printControlPortrait.printPreviewPortrait.PreviewSurface.LoadDesign(UDFDesign, PrintOptions.LabelPartInfo, outputOrientation, isClearPreviousDesign: true, 0, 0, false, driverName);
                    this.printControlPortrait.printPreviewPortrait.PreviewSurface.RefreshPreview(printOptions, IsDisplaySide2Preview);
                }
            }
            else
            {
                this.printControlPortrait.printPreviewPortrait.SetupPrintPreviewType(printOptions);
                this.printControlPortrait.printPreviewPortrait.PreviewSurface.SetCurrentInstalledSupply(
                    InstalledPart, InstalledPartTapeColor, InstalledRibbon?.PanelLength ?? 0, this._nativeBiDi, printOptions, PrintRegion);
                this.printControlPortrait.printPreviewPortrait.PreviewSurface.LoadDesign(UDFDesign, PrintOptions.LabelPartInfo, outputOrientation, isClearPreviousDesign: true, 0, 0, false, driverName);
                this.printControlPortrait.printPreviewPortrait.PreviewSurface.RefreshPreview(printOptions, IsDisplaySide2Preview);
            }

        }

        // This function is invoked when label copies are changed
        private void LabelCopiesChanged()
        {
            // Cut options are checked before ribbon panels, and both read the job length from the
            // preview surface.
            CheckCutOptionSettingWithPrintJobLength();
            CheckForRibbonPanelError();
        }

        // This function is invoked when label quantity is changed
        private void LabelQuantityChanged()
        {
            SyncCounterNumberWithPrintOptions();
        }

        private void SyncCounterNumberWithPrintOptions()
        {
            // The counter follows LabelQuantity only when the options have a counter; otherwise
            // CounterNumberOfLabels is left alone.
            if (PrintOptions != null && this.PrintOptions.HasCounter)
            {
                this.CounterNumberOfLabels = this.PrintOptions.LabelQuantity;
            }
        }

        /// <summary>
        /// Decides which end-of-job cut options the current job allows. LoadCutOptions is set true
        /// first and set false only on the paths that force CutAtEndOfLabel. Nothing is checked
        /// unless the selected printer is Online.
        /// </summary>
        internal void CheckCutOptionSettingWithPrintJobLength()
        {
            this.LoadCutOptions = true;
            if (SelectedPrinter?.Status == PrinterStatus.Online)
            {
                // Check for min and max label length supported by the printer
                var labelLengthInfo =
                    CustomLocatorExtension.GetLabelLengthsDatabase(BWServiceLocator.Current)
                        .PrinterLengths
                        .Where(x => x.PrinterId == this.SelectedPrinter.PrinterId);

                // Over this printer's entries, minLabelLength ends as the largest MaxLength and
                // maxLabelLength as the smallest MinLength. Entries (Min 1, Max 5) and (Min 2, Max
                // 4) give minLabelLength 5 and maxLabelLength 1. With no entries they stay at 0
                // and double.MaxValue.
                double minLabelLength = 0;
                double maxLabelLength = double.MaxValue;
                foreach (PrinterLengthInfo information in labelLengthInfo)
                {
                    if (information.MaxLength > minLabelLength)
                    {
                        minLabelLength = information.MaxLength;
                    }

                    if (information.MinLength < maxLabelLength)
                    {
                        maxLabelLength = information.MinLength;
                    }
                }

                // If "PrintOptions" is null OR "LabelPartInfo" is null then we should not access any properties of them.
                // Because if either of them is null, accessing "CurrentPrintJobLength" will fail at some point.
                if (this.PrintOptions == null || this.PrintOptions.LabelPartInfo == null)
                {
                    return;
                }

                // The job length in inches is read from the preview surface, so it reflects the
                // last preview refresh.
                double currentPrintJobLength = GetCurrentPrintJobLength();
                // When extended options are supported and the user can pick a cut type other than
                // NoCut, IsLabelTooSmallForCutOption makes the decision and none of the rules
                // below run.
                if (this.ExtendedPrintOptions is not ExtendedPrintOptionsNotSupported &&
                    this.PrintOptions.PostPrintUserSelectedMode == PostPrintUserSelectedMode.UserCanSelectCutType &&
                    this.PrintOptions.EndOfJobCutOption != EndOfJobCutOption.NoCut)
                {
                    IsLabelTooSmallForCutOption();
                    return;
                }

                if (this.PrintOptions.LabelPartInfo.IsContinuous)
                {
                    // For BP35, BP37 and S3700 printers, when we have cut command too small for the printer to execute, printer was giving cut beyond the
                    // label and buzzer feedback was telling that cut is not possible in label.
                    if ((this.SelectedPrinter.DriverName == "BBP35(37)" ||
                            PrintEngine.Printing.Common.IsSyranexS3700Printer(this.SelectedPrinter.DriverName)) &&
                        (this.HasValidSupplySaverOrTilingSettings() ||
                        PrintRegion.ContainsCutEntities()))
                    {
                        // This compares the job with the MaxLabelLength property, not the local
                        // maxLabelLength above. A longer continuous job on these printers, with
                        // supply saver, tiling or cut entities, is forced to cut at end of label
                        // and LoadCutOptions is turned off.
                        if (currentPrintJobLength > this.MaxLabelLength)
                        {
                            this.PrintOptions.EndOfJobCutOption = EndOfJobCutOption.CutAtEndOfLabel;
                            this.LoadCutOptions = false;
                            return;
                        }
                    }
                }

                // here when we have label copies we need to overrun a minimum of 2.54 inch length for proper cutting
                if (this.PrintOptions.LabelCopies > 1 && this.PrintOptions.LabelPartInfo.IsContinuous)
                {
                    // Continuous jobs with several copies that run past minLabelLength are forced
                    // to cut at end of label. With minLabelLength 5, a 6-inch job is forced, while
                    // a 4-inch job falls through and nothing else is checked.
                    if (currentPrintJobLength > minLabelLength)
                    {
                        this.PrintOptions.EndOfJobCutOption = EndOfJobCutOption.CutAtEndOfLabel;
                        this.LoadCutOptions = false;
                        return;
                    }
                }
                else
                {
                    // Reached for single copies or non-continuous parts. The height used is the
                    // part height plus twice UnPrintableTop; for example, a height of 1.0 with
                    // UnPrintableTop 0.1 gives 1.2 before PartDimensionInInches converts it for
                    // the comparison.
                    var unPrintableTop = this.PrintOptions.LabelPartInfo.UnPrintableTop;
                    var height = this.PrintOptions.LabelPartInfo.Height + (2 * unPrintableTop);

                    // The height check runs only when some length entry lowered maxLabelLength. A
                    // part below that limit is marked too small, and a CutAtEndOfLabel choice
                    // becomes CutAtEndOfJob. The model excluded by driver name always has the flag
                    // cleared instead.
                    if (maxLabelLength != double.MaxValue &&
                        height.PartDimensionInInches() < maxLabelLength &&
                        !PrintEngine.Printing.Common.IsSyranexM511Printer(this.SelectedPrinter.DriverName))
                    {
                        this.IsCutAtEndOfJobSinceLabelTooSmall = true;
                        this.CutAtEndOfLabelErrorMessage = Properties.Resources.PrintCopiesControl_CutAtEndOfLabelErrorMessage;
                        if (this.PrintOptions.EndOfJobCutOption == EndOfJobCutOption.CutAtEndOfLabel)
                        {
                            this.PrintOptions.EndOfJobCutOption = EndOfJobCutOption.CutAtEndOfJob;
                        }
                    }
                    else
                    {
                        this.IsCutAtEndOfJobSinceLabelTooSmall = false;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the label previews from the landscape or portrait surface, chosen by the part's
        /// orientation only (ControlOrientation isn't consulted), and lets
        /// ExtendedPrintOptionsHelper decide whether the cut option is too small. The minimum
        /// length and unit text follow the user's ruler unit, and the extended options supply an
        /// inch minimum as well.
        /// </summary>
        private void IsLabelTooSmallForCutOption()
        {
            var contentPrintedList = new List<PrintLabelPreview>();

            if (this.PrintOptions.LabelPartInfo.OutputOrientation == LabelOutputOrientation.Landscape)
            {
                contentPrintedList = this.printControlLandscape.printPreviewLandscape.PreviewSurface.ListOfLabelPreview;
            }
            else
            {
                contentPrintedList = this.printControlPortrait.printPreviewPortrait.PreviewSurface.ListOfLabelPreview;
            }

            var minLabelLengthForCutOption = this.UnitOfMeasure == RulerUnit.inches ? MIN_LABEL_LENGTH_FOR_CUT_OPTION_INCHES : MIN_LABEL_LENGTH_FOR_CUT_OPTION_MM;
            string unitMeasure = this.UnitOfMeasure == RulerUnit.inches ? Properties.Resources.UnitsIndicationLabel_InchesShortForm : Properties.Resources.UnitsIndicationLabel_MillimetersShortForm;

            var result = ExtendedPrintOptionsHelper.IsCutOptionTooSmall(
                contentPrintedList.Select(item => item.CurrentLabelContent).ToList(),
                this.PrintRegion.Height,
                this.PrintOptions,
                this.ExtendedPrintOptions.GetMinLabelLengthForCutOptionInches(),
                minLabelLengthForCutOption,
                unitMeasure);

            this.IsCutAtEndOfJobSinceLabelTooSmall = result.IsCutAtEndOfJobSinceLabelTooSmall;
            this.CutAtEndOfLabelErrorMessage = result.CutAtEndOfLabelErrorMessage;
        }

        /// <summary>
        /// Returns the job length in inches. WPF measures in device-independent units of 96 per
        /// inch, so the width (landscape) or height (portrait) is divided by 96 and then by the
        /// surface's scale ratio. For example, an extent 480 wide at scale 2 gives 480 / 96 / 2 =
        /// 2.5 inches. A zero ratio skips the scaling step.
        /// </summary>
        private double GetCurrentPrintJobLength()
        {
            Size labelsize;
            double scaleRatio;
            double currentPrintJobLength;
            if (this.PrintOptions.LabelPartInfo.OutputOrientation == LabelOutputOrientation.Landscape ||
                this.ControlOrientation == PrintControlOrientation.Landscape)
            {
                labelsize = this.printControlLandscape.printPreviewLandscape.PreviewSurface.SizeExtent;
                scaleRatio = this.printControlLandscape.printPreviewLandscape.PreviewSurface.ScaleRatio;
                currentPrintJobLength = labelsize.Width / 96d;
            }
            else
            {
                labelsize = this.printControlPortrait.printPreviewPortrait.PreviewSurface.SizeExtent;
                scaleRatio = this.printControlPortrait.printPreviewPortrait.PreviewSurface.ScaleRatio;
                currentPrintJobLength = labelsize.Height / 96d;
            }

            if (scaleRatio != 0)
            {
                labelsize.Width /= scaleRatio;
                labelsize.Height /= scaleRatio;
                currentPrintJobLength = currentPrintJobLength / scaleRatio;
            }

            return currentPrintJobLength;
        }

        /// <summary>
        /// Reacts to any PrintOptions property change. Supply-saver toggles are handled first, then
        /// the ranges are rebuilt and the existing preview refreshed. For copies or supply-saver
        /// changes, the cut and ribbon checks run last.
        /// </summary>
        private void PrintOptions_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SupplySaver")
            {
                if (PrintOptions.SupplySaver)
                {
                    bool supplySaverEnabled;
                    // The splash helper wraps only the reading of the installed supply and is
                    // disposed before availability is checked. This call passes true, where the
                    // other callers in this class pass false.
                    using (var splashScreenHelper = new SplashScreenHelper(ApplicationBase.MainWindowHandleForSingleton))
                    {
                        splashScreenHelper.Show(() => CenteredCircularProgressBar.Create(Properties.Resources.PrintControl_CheckingSuppliesSplashScreen));
                        ProcessInstalledPrinterSupply();
                    }
                    supplySaverEnabled = this.CheckIfSupplySaverAvailable(true);
                    if (supplySaverEnabled && _analyticsService != null)
                    {
                        _analyticsService.TrackEvent("Supply Saver enabled.", null, null);
                    }

                    // Collate and reverse printing stay disabled while supply saver is in effect
                    // and are re-enabled when it isn't available. In that case the method stops
                    // before rebuilding the ranges or the preview.
                    IsCollateOptionEnabled = !supplySaverEnabled;
                    IsReversePrintingOptionEnabled = !supplySaverEnabled;
                    if (!supplySaverEnabled)
                    {
                        return;
                    }
                }
                else
                {
                    // In case of continuousparts this.LabelPartTape will be null
                    // setting it to installed part as printing from SetUpPrintTab will refer to this
                    this.LabelPartTape = PrintOptions.LabelPartInfo;

                    // Turning supply saver off takes the tape color from the region's background
                    // and re-enables the options. It then re-runs the part mismatch check, so the
                    // alerts reflect the normal part again.
                    this.LabelPartTapeColor = this._printerServices.GetTapeColorFromColor(this.PrintRegion.BackColor);
                    this.IsCollateOptionEnabled = true;
                    this.IsReversePrintingOptionEnabled = true;

                    this.CheckForInstalledPartMismatch();
                }
            }

            // A change to PrintRanges itself returns before GeneratePrintRanges, so the ranges are
            // never rebuilt in response to their own change.
            if (e.PropertyName == "PrintRanges")
            {
                return;
            }

            this.GeneratePrintRanges();

            // A LabelsToPrint change under supply saver stops here when supply saver can't be
            // used.
            if (e.PropertyName == "LabelsToPrint" && PrintOptions.SupplySaver && !this.CheckIfSupplySaverAvailable(false))
            {
                return;
            }

            //Does the printer configuration need to be updated based on supply saver action or is Screen 
            //Orientation in Landscape . If yes then user Landscape printer setup
            //background color is inherited by printcontrollandscape from printcontrol
            //hence does not need to be set  
            PrintOptions printPreviewOptions;
            // As in PrintRange_PropertyChanged, supply saver or tiling makes the preview work on a
            // clone set to AllLabels, leaving the user's options unchanged.
            if (HasValidSupplySaverOrTilingSettings())
            {
                var printerWrapper = this._printerServices.GetPrinterByName(this.SelectedPrinter.PrinterName);
                if (printerWrapper == null)
                {
                    ProxyLogger.Instance.Debug($"Cannot update print options for {this.SelectedPrinter.PrinterName} since IPrinter is null");

                    return;
                }

                printPreviewOptions = PrintOptions.Clone();
                printPreviewOptions.LabelsToPrint = LabelsToPrint.AllLabels;
                printPreviewOptions.SelectedPrinter = printerWrapper;
                printPreviewOptions.ColorType = this.ColorType;
            }
            else
            {
                printPreviewOptions = this.PrintOptions;
            }

            // Only SetupPrintPreviewType and RefreshPreview run here; the design and installed
            // supply loaded earlier stay on the surface.
            bool rigid = printPreviewOptions.LabelPartInfo.IsRigid;
            if (PrintOptions.LabelPartInfo.OutputOrientation == LabelOutputOrientation.Landscape ||
                this.ControlOrientation == PrintControlOrientation.Landscape)
            {
                if (!rigid)
                {
                    this.printControlLandscape.printPreviewLandscape.SetupPrintPreviewType(printPreviewOptions);
                    this.printControlLandscape.printPreviewLandscape.PreviewSurface.RefreshPreview(printPreviewOptions, IsDisplaySide2Preview);
                }
                else
                {
                    this.printControlPortrait.printPreviewPortrait.SetupPrintPreviewType(printPreviewOptions);
                    this.printControlPortrait.printPreviewPortrait.PreviewSurface.RefreshPreview(printPreviewOptions, IsDisplaySide2Preview);
                }
            }
            else
            {
                this.printControlPortrait.printPreviewPortrait.SetupPrintPreviewType(printPreviewOptions);
                this.printControlPortrait.printPreviewPortrait.PreviewSurface.RefreshPreview(printPreviewOptions, IsDisplaySide2Preview);
            }
            // These checks come after RefreshPreview because GetCurrentPrintJobLength reads the
            // preview surface's extent.
            if (e.PropertyName == "LabelCopies" || e.PropertyName == "SupplySaver")
            {
                this.CheckCutOptionSettingWithPrintJobLength();
                this.CheckForRibbonPanelError();
            }
        }

        /// <summary>
        /// Without a CheckInstalledPart strategy, every part counts as correct; otherwise the
        /// strategy decides for this design, installed part and printer.
        /// </summary>
        private bool HaveCorrectPartInstalled()
        {
            return CheckInstalledPart == null || CheckInstalledPart.IsInstalledPartCorrect(LabelDesignFile, InstalledPart, SelectedPrinter);
        }

        // Check for Matching PartID
        private void CheckForInstalledPartMismatch()
        {
            // Sets InstalledLabelPartMismatch and PrinterNotAvailable from the installed part and
            // raises PartMismatchEvent on a mismatch. Both flags are reset first. Any exception is
            // swallowed, leaving whatever values had been set before it.
            bool tapeColorNull = false;
            bool mediaColorIsInstalled = true;

            InstalledLabelPartMismatch = false;
            PrinterNotAvailable = false;

            try
            {
                if (InstalledPart != null && PrintOptions.LabelPartInfo != null)
                {
                    // Parts match by Id by default. For continuous parts, a match also copies the
                    // installed YNumber into the print options, which the existing note says the
                    // printer needs.
                    bool isMatchingPartId = (InstalledPart.Id == PrintOptions.LabelPartInfo.Id);

                    // For continuous parts' YNumber must be sent to print label to printer
                    if (PrintOptions.LabelPartInfo.IsContinuous && isMatchingPartId)
                    {
                        PrintOptions.LabelPartInfo.DefaultYNumber = InstalledPart.DefaultYNumber;
                    }

                    //Now IsCustom flag is not reliable.
                    //When print tab is loaded for custom labels, IsCustom will become true for a brief moment while print tab loads whether custom label or not
                    //Currently IsCustom flag is used to decide whether to check DefaultYnumber or not
                    //After fix we will use YNumber of the supply to see if it is custom label
                    bool isCustomLabel = PrintOptions.LabelPartInfo.IsCustom || InstalledPart.IsCustom;
                    // When either side is custom, the Id result is replaced by a DefaultYNumber
                    // comparison, so two custom parts with equal Ids but different YNumbers don't
                    // match.
                    if (isCustomLabel)
                    {
                        isMatchingPartId = InstalledPart.DefaultYNumber == PrintOptions.LabelPartInfo.DefaultYNumber; //This code is put to work around an issue where user prints a part with same dimension but different ynumber
                    }
                    //we want to check if tapecolor 'has been set'
                    if (LabelPartTapeColor == null)
                    {
                        // With no tape color chosen, the color counts as matching and the
                        // analytics event below is skipped.
                        tapeColorNull = true;
                    }
                    else
                    {
                        mediaColorIsInstalled = InstalledPartTapeColor.BrushColor == LabelPartTapeColor.BrushColor;
                    }

                    var haveCorrectPartInstalled = this.HaveCorrectPartInstalled();

                    // With the override set, only HaveCorrectPartInstalled decides, and
                    // IsPartMismatchedWithMappedSupplies confirms a mismatch. The Id and YNumber
                    // result is ignored on this path.
                    if (CheckInstalledPart != null && CheckInstalledPart.IsOverrideDefaultLabelMisMatchBehavior)
                    {
                        if (!haveCorrectPartInstalled)
                        {
                            InstalledLabelPartMismatch = IsPartMismatchedWithMappedSupplies(mediaColorIsInstalled);
                        }
                        else
                        {
                            InstalledLabelPartMismatch = false;
                        }
                    }
                    else
                    {
                        //Check to see if User has not installed the correct Label Part
                        if (!haveCorrectPartInstalled || !isMatchingPartId)
                        {
                            // A wrong part or Id is confirmed through
                            // IsPartMismatchedWithMappedSupplies together with the color result.
                            // Otherwise the other two terms are already true, so the outcome is a
                            // mismatch only when the tape colors differ.
                            InstalledLabelPartMismatch = IsPartMismatchedWithMappedSupplies(mediaColorIsInstalled);
                        }
                        else
                        {
                            //Nowcheck to see if the Part/Tape color are mismatched
                            InstalledLabelPartMismatch = !(isMatchingPartId && mediaColorIsInstalled && haveCorrectPartInstalled);
                        }
                    }

                    // Non-continuous parts that list either the multicolor or the color-and-cut
                    // printer type never report a mismatch, whatever was decided above.
                    if (!InstalledPart.IsContinuous)
                    {
                        PrinterTypeInfo colorandcut = _printerServices.PartsDB.GetPrinterTypeInfoByName(GM_COLOR_AND_CUT);
                        PrinterTypeInfo gm7000m = _printerServices.PartsDB.GetPrinterTypeInfoByName(GM_MULITCOLOR);

                        if (InstalledPart.PrinterTypes.Contains(gm7000m) || InstalledPart.PrinterTypes.Contains(colorandcut))
                        {
                            InstalledLabelPartMismatch = false;
                        }
                    }

                    // The routed event is raised whenever a mismatch stands, but analytics are
                    // logged only when a tape color was set.
                    if (InstalledLabelPartMismatch)
                    {
                        if (_analyticsService != null && !tapeColorNull)
                        {
                            _analyticsService.TrackEvent("Print page. Label Part Alert event", null, null);
                        }
                        var evt = new RoutedEventArgs(PartMismatchEvent);
                        this.RaiseEvent(evt); // To all the clients interested in receiving mismatched installed media event
                    }
                }
                else
                {
                    // A missing installed part or part info is reported as printer not available
                    // rather than as a mismatch.
                    InstalledLabelPartMismatch = false;
                    PrinterNotAvailable = true;
                }
            }
            catch
            {
                //do nothing
            }
        }

        /// <summary>
        /// Sets CutObjectsError when the print region has cut entities and the installed cut
        /// capability isn't CutCapable. Without an installed part and part info, the flag stays
        /// false.
        /// </summary>
        private void CheckForCutObjectsError()
        {
            CutObjectsError = false;

            // Check for error only when the supply selection happens from PrintSetup tab (not from Label Design tab)
            if (InstalledPart != null && PrintOptions.LabelPartInfo != null)
            {
                if (InstalledPart != null)
                {
                    if (PrintRegion.ContainsCutEntities() && InstalledCutCapability != ECutCapability.CutCapable)
                    {
                        CutObjectsError = true;
                        return;
                    }
                }
                else
                {
                    CutObjectsError = false;
                }
            }
        }

        private void CheckForFlashManualPartInstalled()
        {
            // For the model matched by driver name, manual substrate mode marks a flash-manual
            // part and clears the part mismatch. This lasts only until
            // CheckForInstalledPartMismatch runs again, because that method sets the mismatch flag
            // itself.
            if (BiDiInfo != null && PrintEngine.Printing.Common.IsBradyi7500Printer(SelectedPrinter.DriverName) && BiDiInfo.SubstrateMode == SubstrateMode.Manual)
            {
                this.FlashManualPartInstalled = true;

                this.InstalledLabelPartMismatch = false;
            }
            else
            {
                this.FlashManualPartInstalled = false;
            }
        }

        /// <summary>
        /// Clears every printer-level flag and notifies the two error properties before reading the
        /// status for the two driver-name groups below. Other printers keep the cleared values.
        /// </summary>
        private void CheckForSpecificPrinterErrorStatus()
        {
            _hasLockLeverOpenError = false;
            _hasBatteryLowError = false;
            _hasCutterJamError = false;
            _hasLeadingEdgeError = false;
            _hasSubstrateStallError = false;
            this.NotifyPropertyChanged("PrinterLevelErrorVisibility");
            this.NotifyPropertyChanged("PrinterLevelErrorMessage");
            OutOfMedia = false;
            OutOfRibbon = false;
            MediaInstalled = true;
            RibbonInstalled = true;
            InvalidMedia = false;
            this.RibbonPanelError = false;

            if (SelectedPrinter?.DriverName != null)
            {
                if (PrintEngine.Printing.Common.IsSyranexM610Printer(SelectedPrinter.DriverName) || PrintEngine.Printing.Common.IsSyranexM710Printer(SelectedPrinter.DriverName))
                {
                    var printer = this._printerServices.GetPrinterByName(this.SelectedPrinter.PrinterName);
                    if (printer != null)
                    {
                        var errorStatus = _printerServices.GetErrorStatusInfoFromPrinter(printer);
                        // -1 means no status was read, so no bits are treated as set.
                        int[] errorData = Convert.ToString(errorStatus == -1 ? 0 : errorStatus, 2).PadLeft(32, '0').Select(c => int.Parse(c.ToString())).ToArray();
                        // The status is written as 32 binary digits, most significant first, so
                        // index 31 is bit 0 and index 23 is bit 8. A status of 3 ends in 11 and
                        // sets the lock-lever and out-of-media flags. The loop stops at index 1,
                        // and indexes below 23 set nothing.
                        for (int i = errorData.Length - 1; i > 0; i--)
                        {
                            if (errorData[i] == 1)
                            {
                                switch (i)
                                {
                                    case 31:
                                        _hasLockLeverOpenError = true;
                                        this.NotifyPropertyChanged("PrinterLevelErrorVisibility");
                                        this.NotifyPropertyChanged("PrinterLevelErrorMessage");
                                        break; // lock lever open
                                    case 30:
                                        OutOfMedia = true;
                                        break; // out of media
                                    case 29:
                                        OutOfRibbon = true;
                                        break; // out of ribbon
                                    case 28:
                                        MediaInstalled = false;
                                        break; // media installed status bit
                                    case 27:
                                        RibbonInstalled = false;
                                        break; // ribbon installed status bit
                                    case 26:
                                        InvalidMedia = true;
                                        break; // invalid media
                                    case 25:
                                        // InstalledRibbonMismatch is set here but isn't among the
                                        // flags this method clears at the start.
                                        InstalledRibbonMismatch = true;
                                        break; // invalid ribbon
                                    case 24:
                                        _hasCutterJamError = true;
                                        this.NotifyPropertyChanged("PrinterLevelErrorVisibility");
                                        this.NotifyPropertyChanged("PrinterLevelErrorMessage");
                                        break; // cutter jam
                                    case 23:
                                        _hasBatteryLowError = true;
                                        this.NotifyPropertyChanged("PrinterLevelErrorVisibility");
                                        this.NotifyPropertyChanged("PrinterLevelErrorMessage");
                                        break; // battery low
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                }
            }

            // This group reports its status as PiclPrinterErrorCodeFlags. A value of -1 means no
            // status was read and leaves the cleared flags.
            if (SelectedPrinter?.DriverName != null && PrintEngine.Printing.Common.IsSyranexM511Printer(SelectedPrinter.DriverName))
            {
                var printer = _printerServices?.GetPrinterByName(SelectedPrinter.PrinterName);

                if (printer != null)
                {
                    var errorCode = _printerServices.GetErrorStatusInfoFromPrinter(printer);

                    if (errorCode == -1)
                    {
                        return;
                    }

                    var printerErrors = (PiclPrinterErrorCodeFlags) errorCode;

                    if (printerErrors.HasFlag(PiclPrinterErrorCodeFlags.CUTTER_JAM))
                    {
                        _hasCutterJamError = true;
                    }

                    if (printerErrors.HasFlag(PiclPrinterErrorCodeFlags.LEADING_EDGE))
                    {
                        _hasLeadingEdgeError = true;
                    }

                    if (printerErrors.HasFlag(PiclPrinterErrorCodeFlags.BATTERY_LOW))
                    {
                        _hasBatteryLowError = true;
                    }

                    if (printerErrors.HasFlag(PiclPrinterErrorCodeFlags.SUBSTRATE_STALL))
                    {
                        _hasSubstrateStallError = true;
                    }

                    if (printerErrors.HasFlag(PiclPrinterErrorCodeFlags.LOCK_LEVER_OPEN))
                    {
                        _hasLockLeverOpenError = true;
                    }

                    // The two error properties are notified again only when a printer-level flag
                    // came on.
                    if (_hasBatteryLowError || _hasCutterJamError || _hasLockLeverOpenError || _hasLeadingEdgeError ||
                        _hasSubstrateStallError)
                    {
                        this.NotifyPropertyChanged("PrinterLevelErrorVisibility");
                        this.NotifyPropertyChanged("PrinterLevelErrorMessage");
                    }

                    if (printerErrors.HasFlag(PiclPrinterErrorCodeFlags.SUBSTRATE_MISMATCH))
                    {
                        InvalidMedia = true;
                    }

                    // Substrate not detected and substrate not found both map to OutOfMedia, and
                    // substrate mismatch maps to InvalidMedia.
                    if (printerErrors.HasFlag(PiclPrinterErrorCodeFlags.SUBSTRATE_NOT_DETECTED))
                    {
                        OutOfMedia = true;
                    }

                    if (printerErrors.HasFlag(PiclPrinterErrorCodeFlags.SUBSTRATE_NOT_FOUND))
                    {
                        OutOfMedia = true;
                    }
                }
            }
        }

        /// <summary>
        /// Sets RibbonPanelError when any ribbon panel the printer reports is shorter than the
        /// current job in inches, for paneled-ribbon printers only. Panels of 3 and 6 inches with a
        /// 4-inch job give an error. A missing printer, a missing panel list or any exception
        /// leaves the flag false.
        /// </summary>
        public void CheckForRibbonPanelError()
        {
            this.RibbonPanelError = false;

            if (SelectedPrinter?.DriverName != null)
            {
                if (IsPaneledRibbonPrinter(SelectedPrinter?.DriverName))
                {
                    try
                    {
                        var printer = _printerServices?.GetPrinterByName(SelectedPrinter.PrinterName);

                        if (printer != null)
                        {
                            // The length is the one from the last preview refresh.
                            double currentPrintJobLength = this.GetCurrentPrintJobLength();

                            var panels = printer.BidirectionalInfo?.GetRibbonPanelLengthInInches();

                            if (panels == null)
                            {
                                this.RibbonPanelError = false;
                                return;
                            }

                            foreach (var panel in panels)
                            {
                                if (panel < currentPrintJobLength)
                                {
                                    this.RibbonPanelError = true;
                                    break;
                                }
                            }
                        }
                    }
                    catch
                    {
                        this.RibbonPanelError = false;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the DPI reported through BiDiInfo onto the selected printer, for that model only.
        /// A reported 0 keeps the existing value.
        /// </summary>
        private void SetI7500Dpi()
        {
            var driverName = this.SelectedPrinter?.DriverName;
            if (PrintEngine.Printing.Common.IsBradyi7500Printer(driverName) && BiDiInfo is not null)
            {
                if (BiDiInfo.DotsPerInch != 0)
                {
                    this.SelectedPrinter.PrinterDPI = BiDiInfo.DotsPerInch;
                }
            }
        }

        /// <summary>
        /// Printers whose ribbons come in panels; this decides whether the panel-length check
        /// applies.
        /// </summary>
        private bool IsPaneledRibbonPrinter(string driverName)
        {
            return PrintEngine.Printing.Common.IsSyranexGlobalMarkPrinter(driverName) ||
                   PrintEngine.Printing.Common.IsSyranexS3700Printer(driverName) ||
                   PrintEngine.Printing.Common.IsSyranexBBP35Printer(driverName);
        }

        /// <summary>
        /// Sets InstalledRibbonMismatch when some printable label content doesn't fit the installed
        /// ribbon's panel. Monochrome or absent ribbons never mismatch. Labels numbered above each
        /// region's LastPrintableLabelNbr are left out.
        /// </summary>
        private void CheckForInstalledRibbonMismatch()
        {
            if (InstalledRibbon != null)
            {
                if (!InstalledRibbon.IsMonochrome)
                {
                    var labelContents = LabelDesignFile.UDFDesign.Regions.SelectMany(x => x.LabelContents.Where(l => l.LabelNumber <= x.LabelContents.LastPrintableLabelNbr));

                    bool ribbonMismatch = false;
                    double contentLength = 0d;
                    foreach (var labelContent in labelContents)
                    {
                        // The loop stops at the first content that doesn't fit, so the
                        // contentLength in the analytics detail is the value returned for that
                        // content.
                        if (!ContentFitInstalledRibbonPanelSize(labelContent, out contentLength))
                        {
                            ribbonMismatch = true;
                            break;
                        }
                    }

                    this.InstalledRibbonMismatch = ribbonMismatch;

                    if (ribbonMismatch)
                    {
                        if (_analyticsService != null)
                        {
                            // Formatted with the invariant culture, so the numbers read the same
                            // whatever the user's locale.
                            string eventDetail = string.Format(CultureInfo.InvariantCulture, "Ribbon panel length: {0}, Label Content length: {1}", InstalledRibbon.PanelLength, contentLength);
                            _analyticsService.TrackEvent("Print page. Ribbon Alert event", eventDetail, null);
                        }

                        // RibbonMismatchEvent is raised on every check that finds a mismatch, not
                        // only when the flag changes.
                        this.RaiseEvent(new RoutedEventArgs(RibbonMismatchEvent));
                    }
                }
                else
                {
                    this.InstalledRibbonMismatch = false;
                }
            }
            else
            {
                this.InstalledRibbonMismatch = false;
            }
        }
    }
}
