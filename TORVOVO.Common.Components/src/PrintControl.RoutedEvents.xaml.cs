/*
 * Rebuilds the label print preview, handles the choice between printing directly and storing the
 * job on the printer, and decides whether the installed supply still matches the label's part.
 * RefreshPreview builds the options the preview shows and sends them to either the landscape or
 * the portrait preview, in a fixed order of calls. The store-or-print button sends both paths
 * through OnPrintButtonClick after setting PrintJobType and DocumentName on the shared
 * PrintOptions. Lock and store choices are written to _commonSettings and saved at once, so they
 * carry over to later sessions. Counter updates change PrintRegion and then call RefreshPreview so
 * the preview shows the new values.
 */
using System;
using System.ComponentModel;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CommonServiceLocator;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.Services;
using TORVOVO.Enterprise.Contracts;
using TORVOVO.Licensing;
using TORVOVO.Presentation;
using PrintEngine.Common;
using PrintEngine.LabelPartsDB;
using PrintEngine.Logging;
using PrintEngine.Printing;
using PrintEngine.Printing.Direct;
using PrintEngine.PrinterServices;
using PrintEngine.PrinterServices.Caltenor;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using PrintEngine.PrinterSpecificInfo;

namespace TORVOVO.Common.Components;

/// <summary>
/// Interaction logic for PrintControl.xaml.
/// </summary>
public partial class PrintControl : IDataErrorInfo
{
    /// <summary>
    /// Identifies the <see cref="PartMismatchEvent"/> routed event.
    /// </summary>
    public static readonly RoutedEvent PartMismatchEvent = EventManager.RegisterRoutedEvent(
        "PartMismatch", RoutingStrategy.Bubble,
        typeof (EventHandler<RoutedEventArgs>), typeof (PrintControl));

    /// <summary>
    /// Identifies the <see cref="RibbonMismatchEvent"/> routed event.
    /// </summary>
    public static readonly RoutedEvent RibbonMismatchEvent = EventManager.RegisterRoutedEvent(
        "RibbonMismatch", RoutingStrategy.Bubble,
        typeof (EventHandler<RoutedEventArgs>), typeof (PrintControl));

    /// <summary>
    /// Identifies the <see cref="ShowPrintingPopupEvent"/> routed event
    /// </summary>
    public static readonly RoutedEvent ShowPrintingPopupEvent = EventManager.RegisterRoutedEvent(
        "ShowPrintingPopup", RoutingStrategy.Bubble,
        typeof(EventHandler<ShowPrintingPopupEventArgs>), typeof(PrintControl));
    
    /// <summary>
    /// Identifies the <see cref="SendToBatchPrintEvent"/> routed event
    /// </summary>
    public static readonly RoutedEvent SendToBatchPrintEvent = EventManager.RegisterRoutedEvent(
        "SendToBatchPrint", RoutingStrategy.Bubble,
        typeof(EventHandler<SendToBatchPrintEventArgs>), typeof(PrintControl));

    /// <summary>
    /// Identifies the <see cref="SendToSavedJobEvent"/> routed event
    /// </summary>
    public static readonly RoutedEvent SendToSavedJobEvent = EventManager.RegisterRoutedEvent(
        "SendToSavedJob", RoutingStrategy.Bubble,
        typeof(EventHandler<SendToBatchPrintEventArgs>), typeof(PrintControl));
    
    /// <summary>
    /// Identifies the <see cref="PrintToFileErrorEvent"/> routed event
    /// </summary>
    public static readonly RoutedEvent PrintToFileErrorEvent = EventManager.RegisterRoutedEvent(
        "PrintToFileErrorEvent", RoutingStrategy.Bubble,
        typeof(EventHandler<PrintToFileErrorEventArgs>), typeof(PrintControl));

    // ReSharper disable once InconsistentNaming
    public static readonly DependencyProperty CheckForErrorsBeforePrintingCheckedProperty =
        DependencyProperty.Register("CheckForErrorsBeforePrintingChecked", typeof(bool), typeof(PrintControl), new PropertyMetadata(false));

    /// <summary>
    /// Identifies the unit of measure dependency property.
    /// </summary>
    public static readonly DependencyProperty UnitOfMeasureProperty =
        UnitsDependentControl.UnitOfMeasureProperty.AddOwner(typeof(PrintControl),
            new FrameworkPropertyMetadata(UnitPropertyChangedCallback));

    /// <summary>
    /// Shows the current design with the installed part, tape color, ribbon panel length and print
    /// region. It returns early, without touching either preview, when a supply saver or tiling
    /// setup is active but the selected printer cannot be resolved.
    /// </summary>
    internal void RefreshPreview()
    {
        // Refers either to a clone of PrintOptions or to PrintOptions itself, depending on the
        // branch below.
        PrintOptions printOptions;

        // With valid supply saver or tiling settings, the preview works on a clone. The overrides
        // below then change only what is shown, and PrintOptions keeps its own range, printer and
        // color for the real print.
        if (HasValidSupplySaverOrTilingSettings())
        {
            var printer = _printerServices.GetPrinterByName(SelectedPrinter?.PrinterName);

            if (printer == null)
            {
                // The message includes the printer name, or an empty value when no printer is
                // selected.
                ProxyLogger.Instance.Debug($"Cannot RefreshPreview For {SelectedPrinter?.PrinterName} since IPrinter is null");
                return;
            }

            printOptions = PrintOptions.Clone();
            printOptions.LabelsToPrint = LabelsToPrint.All; //hide tiling/saver
            printOptions.SelectedPrinter = printer; //use current dropdown printer on the preview (tiling/saver)
            printOptions.ColorType = ColorType; //use current dropdown color on the preview (tiling/saver)                 
        }
        else
        {
            // No clone is made here. The preview calls below receive PrintOptions directly.
            printOptions = PrintOptions;
        }

        LabelOutputOrientation labelOutputOrientation;
        // Custom parts carry their own output orientation. Other parts have it looked up by part
        // Id through the printer services.
        if (PrintOptions.LabelPartInfo.IsCustom)
        {
            labelOutputOrientation =  PrintOptions.LabelPartInfo.OutputOrientation;
        }
        else
        {
            labelOutputOrientation =  _printerServices.GetPartInfoOutputOrientation(PrintOptions.LabelPartInfo.Id);
        }

        // The side 2 preview is only ever switched off here, for single-sided parts. This method
        // never switches it on.
        if (!printOptions.LabelPartInfo.IsDoubleSided)
        {
            IsDisplaySide2Preview = false;
        }

        // Saves the tape color so it can be restored at the end. This keeps the J7300 swap limited
        // to the preview.
        var current = InstalledPartTapeColor; //temporary change for print preview on J7300

        string driverName = SelectedPrinter?.DriverName ?? string.Empty;
        // For J7300 drivers, the preview paints the tape with the print region's background color,
        // copied channel by channel as A, R, G, B. An empty Region is created first if none
        // exists.
        if (PrintEngine.Printing.Common.IsSyranexJ7300Printer(driverName))
        {
            PrintRegion ??= new Region();

            TapeColor tc;
            InstalledPartTapeColor = tc = new TapeColor { Color = System.Drawing.Color.FromArgb(
                PrintRegion.BackColor.A,PrintRegion.BackColor.R,PrintRegion.BackColor.G,PrintRegion.BackColor.B), Name = "J7300 BG Color" };
        }

        // Rigid parts always use the portrait preview. Non-rigid parts use landscape when the part
        // is horizontal or the control is in landscape. For example, a horizontal rigid part goes
        // to portrait.
        var isRigid = printOptions.LabelPartInfo.IsRigid;
        if ((PrintOptions.LabelPartInfo.OutputOrientation == LabelOutputOrientation.Horizontal
            || ControlOrientation == PrintControlOrientation.Landscape) && !isRigid)
        {
            printControlLandscape.labelsToPrintControl.SetPrintRange(PrintRange);
            printControlLandscape.printPreviewLandscape.SetupPrintPreviewType(printOptions);
            // The call order is: print range, preview type, installed supply, design, then
            // refresh. With no installed ribbon, the panel length passed is 0.
            printControlLandscape.printPreviewLandscape.PreviewSurface.SetCurrentInstalledSupply(InstalledPart, InstalledPartTapeColor, InstalledRibbon?.PanelLength ?? 0, _nativeBiDi, printOptions, PrintRegion);
            printControlLandscape.printPreviewLandscape.PreviewSurface.LoadDesign(UDFDesign, PrintOptions.LabelPartInfo, labelOutputOrientation, MinLabelLength, MaxLabelLength, IsLayoutAcrossTerminalStripZones, SelectedPrinter?.DriverName ?? string.Empty);
            printControlLandscape.printPreviewLandscape.PreviewSurface.RefreshPreview(printOptions, IsDisplaySide2Preview);
        }
        else
        {
            //Both are on the screen at the same time.
            printControlPortrait.labelsToPrintControl.SetPrintRange(PrintRange);
            printControlPortrait.printPreviewPortrait.SetupPrintPreviewType(printOptions);
            printControlPortrait.printPreviewPortrait.PreviewSurface.SetCurrentInstalledSupply(InstalledPart, InstalledPartTapeColor, InstalledRibbon?.PanelLength ?? 0, _nativeBiDi, printOptions, PrintRegion);
            printControlPortrait.printPreviewPortrait.PreviewSurface.LoadDesign(UDFDesign, PrintOptions.LabelPartInfo, labelOutputOrientation, MinLabelLength, MaxLabelLength, IsLayoutAcrossTerminalStripZones, SelectedPrinter?.DriverName ?? string.Empty);
            printControlPortrait.printPreviewPortrait.PreviewSurface.RefreshPreview(printOptions, IsDisplaySide2Preview);
        }

        // Restores the tape color saved before the J7300 override, so the stored
        // InstalledPartTapeColor is unchanged after the preview.
        InstalledPartTapeColor = current; //change the back
    }

    /// <summary>
    /// Creates labels in the design up to endLabel, renumbers counters in PrintRegion from
    /// startLabel to endLabel, stores the updated region, and then refreshes the preview so it
    /// shows the new counter values.
    /// </summary>
    internal void SetPrintRangeBasedInCounterLabelNumber(int startLabel, int endLabel)
    {
        CounterPrintingHelper.CreateNewLabels(endLabel, _numberOfLabels, UDFDesign);
        
        var counterUpdatedPrintRegion = 
            _counterHelper.UpdateCountersInLabels(UDFDesign, PrintRegion, endLabel, startLabel);
        PrintRegion = counterUpdatedPrintRegion;

        RefreshPreview();
    }

    private void ComboBoxSelectPrintOption_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Compares the item's text with the localized Print resource. Any other item counts as
        // storing the job on the printer.
        if (((ComboBoxItem)ComboBoxSelectPrintOption.SelectedItem).Content.ToString() == Properties.Resources.PrintControl_Print)
            StorePrintJobOnPrinter = false;
        else
            StorePrintJobOnPrinter = true;

        // Saves the choice at once, so it is kept for later sessions.
        _commonSettings.StorePrintJobOnPrinter = StorePrintJobOnPrinter;
        _commonSettings.SaveToStorage();        
    }

    /// <summary>
    /// Prints directly when storing is off. Otherwise it validates the job, shows the
    /// store-on-printer dialog, and prints only if the dialog is confirmed.
    /// </summary>
    private void btnPrintWithStoreOption_Click(object sender, RoutedEventArgs e)
    {
        if (!StorePrintJobOnPrinter)
        {
            // The direct path uses the design file name as the document name, which is null when
            // no file is loaded.
            PrintOptions.PrintJobType = PrintJobType.Direct;
            PrintOptions.DocumentName = LabelDesignFile?.Name;
            OnPrintButtonClick(null, null);
        }
        else
        {
            // Templates with counters on parts with more than one column per sheet cannot be
            // stored. The user gets a warning and nothing is printed.
            if (LabelDesignFile != null && LabelDesignFile.IsTemplate && PrintOptions.HasCounter && PrintOptions.LabelPartInfo.ColumnsPerSheet > 1)
            {
                this.GetUiService().ShowMessage(Properties.Resources.Store_Print_Job_CountersNotSupportedOnMultiAcross,
                    Properties.Resources.SupplyMismatch_Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            //Saved Print Job Dialog
            
            var printJobTitle = Properties.Resources.Store_Print_Job_On_Printer;

            // The peel print mode warning starts collapsed. It becomes visible only for I7500
            // extended options when the printer reports native BiDi supply info and the mode
            // conflicts with the user's options.
            var i7500PrintModeMismatchVisibility = Visibility.Collapsed;
            if (ExtendedPrintOptions is ExtendedPrintOptionsI7500 i7500)
            {
                var info = _printerServices.GetSupplyInfoFromPrinter(_selectedPrinter.PrinterName)?.NativeBiDi;
                if (info != null)
                {
                    i7500PrintModeMismatchVisibility = i7500.IsPeelPrintModeMismatchedWithUserOptions(info, PrintOptions)
                        ? Visibility.Visible
                        : Visibility.Collapsed;
                }
            }
            
            // Lock settings are hidden when the printer firmware is below the minimum version for
            // this part type, or when the driver cannot store those files.
            var lockSettingsVisibility = AEPPSupport.AEPPSupportHelper.DoesNotMeetMinFWVersionToStoreAsVELMENIX(_printerServices, SelectedPrinter, PrintOptions.LabelPartInfo.IsRfidPart)
                || !PrinterSpecificInfoDataBase.Instance.CanStoreVELMENIXFiles(_selectedPrinter.DriverName) 
                    ? Visibility.Collapsed
                    : Visibility.Visible;

            // The stored-labels message appears only when a selection or range is being printed,
            // not all labels.
            var labelsStoredMsgVisibility = IsSelectionOrRange() ? Visibility.Visible : Visibility.Collapsed;
            
            var storedPrintJobDialog = new StoreOnPrinterPrintDialog
            {
                FileName = LabelDesignFile?.Name,
                LockSettingsVisibility = lockSettingsVisibility,
                IsI7500PrintModeMismatch = i7500PrintModeMismatchVisibility,
                LabelsStoredMsgVisibility = labelsStoredMsgVisibility,
                LockPageLayout = _commonSettings.LockPageLayout,
                LockPrintCopies = _commonSettings.LockPrintCopies,
                LockPrintSorting = _commonSettings.LockPrintSorting
            };

            // A false result leaves the settings and PrintOptions unchanged and prints nothing.
            var dialogResult = this.GetUiService().Show(storedPrintJobDialog, printJobTitle);

            if (dialogResult)
            {
                //save new settings
                _commonSettings.LockPageLayout = storedPrintJobDialog.LockPageLayout;
                // The dialog values are saved to common settings first, so the dialog opens with
                // them next time. They are then copied into this print's options.
                _commonSettings.LockPrintCopies = storedPrintJobDialog.LockPrintCopies;
                _commonSettings.LockPrintSorting = storedPrintJobDialog.LockPrintSorting;
                _commonSettings.SaveToStorage();

                //set current print operation with new settings
                PrintOptions.LockPageLayout = _commonSettings.LockPageLayout;
                PrintOptions.LockPrintCopies = _commonSettings.LockPrintCopies;
                PrintOptions.LockPrintSorting = _commonSettings.LockPrintSorting;
                PrintOptions.PrintJobType = PrintJobType.Saved;
                // The stored job takes its name from the text the user typed in the dialog, not
                // from the design file name.
                PrintOptions.DocumentName = storedPrintJobDialog.PrintJobText.Text;
                
                OnPrintButtonClick(null, null);
            }
        }
    }

    /// <summary>
    /// Returns true when the installed supply should be treated as mismatched. It returns false
    /// only when the part matches and tapeColorMatch is also true. For example, a matching part
    /// with tapeColorMatch false still returns true.
    /// </summary>
    private bool IsPartMismatchedWithMappedSupplies(bool tapeColorMatch)
    {
        //This function is the mismatch check for print popup.
        //If the print dialog popup appears, then isMismatchParts flag is always true
        //For RCS100, YLIC 157 storage Label has no YNumber
        if (!string.IsNullOrWhiteSpace(PrintOptions.LabelPartInfo.DefaultYNumber)
            && PrintOptions.LabelPartInfo.DefaultYNumber.IsDefaultYNumberCorrectForCurrentTapeColor(LabelPartTapeColor, PrintOptions.LabelPartInfo))
        {
            // This branch runs only when the label part has a non-blank default Y number that
            // suits the current tape color. The part counts as matching unless the Y number
            // comparison reports a mismatch.
            var isPartStillMatching = !PrintOptions.LabelPartInfo.DefaultYNumber.IsPartMismatchWithNewYNumber(InstalledPart.DefaultYNumber);

            if (isPartStillMatching)
            {
                // Analytics records the old and new part and printer whenever the part matches,
                // even if the tape color does not.
                using (_analyticsService.StartSuperEvent("Renamed Part Matched"))
                {
                    _analyticsService.TrackEvent("Renamed part match. Old part",
                        LabelDesignFile.PartInfo.DefaultYNumber + " - " + LabelDesignFile.PartInfo.Name);
                    _analyticsService.TrackEvent("Renamed part match. Old printer", LabelDesignFile.PrinterDriverName);
                    _analyticsService.TrackEvent("Renamed part match. New part",
                        InstalledPart.DefaultYNumber + " - " + InstalledPart.Name);
                    _analyticsService.TrackEvent("Renamed part match. New printer", SelectedPrinter.DriverName);
                }
            }

            return ! (tapeColorMatch && isPartStillMatching);
        }

        // Without a usable default Y number, the match is decided against the part's related
        // parts, using the label's tape color.
        var result = PrintOptions.LabelPartInfo.DoesInstalledPartMatchWithCurrentRelatedParts(InstalledPart, LabelPartTapeColor, false);

        if (result)
        {
            using (_analyticsService.StartSuperEvent("Renamed Part Matched"))
            {
                _analyticsService.TrackEvent("Renamed part match. Old part",
                    LabelDesignFile.PartInfo.DefaultYNumber + " - " + LabelDesignFile.PartInfo.Name);
                _analyticsService.TrackEvent("Renamed part match. Old printer", LabelDesignFile.PrinterDriverName);
                _analyticsService.TrackEvent("Renamed part match. New part",
                    InstalledPart.DefaultYNumber + " - " + InstalledPart.Name);
                _analyticsService.TrackEvent("Renamed part match. New printer", SelectedPrinter.DriverName);
            }
        }

        // Same rule as the Y number branch: a mismatch unless both the part and the tape color
        // match.
        return ! ( result && tapeColorMatch);
    }

    /// <summary>
    /// Returns false for a blank driver name and for drivers with no printer-specific info.
    /// Otherwise it returns the value recorded for that driver.
    /// </summary>
    private bool Is180Rotatable(string driverName)
    {
        if (string.IsNullOrWhiteSpace(driverName))
        {
            return false;
        }

        var info = PrinterSpecificInfoDataBase.Instance.GetInfo(driverName);

        if (info == null)
        {
            return false;
        }

        return info.Is180RotatablePrinter;
    }

    /// <summary>
    /// True only for Selection or Range. All, and any value not listed, give false.
    /// </summary>
    private bool IsSelectionOrRange()
    {
        switch (PrintOptions.LabelsToPrint)
        {
            case LabelsToPrint.All:
                return false;
            case LabelsToPrint.Selection:
                return true;
            case LabelsToPrint.Range:
                return true;
            default:
                return false;
        }
    }

}
