/*
 * Reads what the selected printer reports as installed and applies it to the print control. It
 * covers the part, ribbon, tape color, cut capability, bidi data and ink cartridge, checks whether
 * supply saver or tiling can be laid out on that media, and handles the advanced settings dialog.
 * A refresh runs ProcessInstalledPrinterSupply, then ProcessInstalledCartridgeWithBidi (which ends
 * in CheckForInstalledInkMismatch), then a silent CheckIfSupplySaverAvailable and a preview
 * refresh. The _isParsingPrinter flag makes overlapping supply reads wait for one another.
 * _addedHandlers keeps the PrintOptions and PrintRange change handlers subscribed at most once.
 * The two _enforce flags decide whether cartridge mismatches are reported at all.
 */
using Ninject;
using ME.MonitoringEngineShared;
using ME.MonitoringEngineShared.Commands;
using TORVOVO.Common.Components.Properties;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.Services;
using TORVOVO.CommonData;
using TORVOVO.Presentation;
using TORVOVO.Presentation.Controls.ProgressBar_Control;
using TORVOVO.Presentation.Controls;
using TORVOVO.Presentation.Helpers;
using PrintEngine.Common;
using PrintEngine.Common.Framework;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelPartsDB;
using PrintEngine.Logging;
using PrintEngine.Printing;
using PrintEngine.PrinterServices;
using PrinterStatus = TORVOVO.Presentation.PrinterStatus;
using PrintEngine.PrinterServices.Caltenor;
using CartridgeType = PrintEngine.PrinterServices.Caltenor.CartridgeType;
using PrintEngine.PrinterServices.DirectPrint;
using PrintEngine.PrinterSpecificInfo;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using PrintEngine.UDF.DataAdapters;
using PrintEngine.UDF.Logic;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Printing;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MessageViewModel = TORVOVO.Presentation.Controls.MessageViewModel;
namespace TORVOVO.Common.Components
{
    public partial class PrintControl
    {
        /// <summary>
        /// Derives the ink error visibility, ColorModeMismatch, CartridgeBidiNotAvailable and the
        /// print button state from InstalledCartridgeType compared with DisplayedCartridgeType.
        /// When the cartridge is known and either enforcement flag is set, the method returns from
        /// inside that block. So the known-cartridge branch at the bottom is only reached when both
        /// enforcement flags are off.
        /// </summary>
        private void CheckForInstalledInkMismatch()
        {
            var headerMessage = string.Empty;
            if (InstalledCartridgeType != CartridgeType.Unknown)
            {
                // Intentional condition. In a future release when the configuration is toggled to active.
                if (_enforceAllCartridgeMismatches || _enforceAlternateColorMismatches)
                {
                    // Installed FourPASS with an expected AITextLabels cartridge is treated as
                    // blocking under either enforcement flag: the print button is disabled.
                    if (InstalledCartridgeType == CartridgeType.FourPASS && DisplayedCartridgeType == CartridgeType.AITextLabels)
                    {
                        headerMessage = string.Format(Properties.Resources.InkCartridge_FullColorModeMismatchErrorMessage, Properties.Resources.CartridgeName_J20_CMY);
                        InkCartridgeErrorVisibility = Visibility.Visible;
                        ColorModeMismatch = true;
                        CartridgeBidiNotAvailable = false;
                        printButton.IsEnabled = false;
                    }
                    else if (InstalledCartridgeType == CartridgeType.AITextLabels && DisplayedCartridgeType == CartridgeType.FourPASS && _enforceAllCartridgeMismatches)
                    {
                        // The reverse case only counts under _enforceAllCartridgeMismatches and
                        // leaves the print button enabled, so the user is warned but can still
                        // print.
                        headerMessage = string.Format(Properties.Resources.InkCartridge_MulticolorModeMismatchErrorMessage, Properties.Resources.CartridgeName_J20_RYK);
                        InkCartridgeErrorVisibility = Visibility.Visible;
                        ColorModeMismatch = true;
                        CartridgeBidiNotAvailable = false;
                        printButton.IsEnabled = true;
                    }
                    else
                    {
                        // Any other pairing, including matching types, clears the error state.
                        InkCartridgeErrorVisibility = Visibility.Collapsed;
                        ColorModeMismatch = false;
                        CartridgeBidiNotAvailable = false;
                        printButton.IsEnabled = true;
                    }

                    // The popup and its analytics event are skipped while the control is being
                    // updated or a splash screen is shown; the flags above are still set either
                    // way.
                    if (ColorModeMismatch && !IsUpdatingPrintControl && !IsShowSplashScreenHelper)
                    {
                        MessageViewModel viewModel = new MessageViewModel(headerMessage, MessageBoxButton.OK, MessageBoxImage.Hand);
                        _analyticsService.TrackEvent("Print page. File/cartridge mismatch error", $"Installed cartridge type {InstalledCartridgeType}");
                        ServiceLocatorExtension.GetUserInteractionService(BWServiceLocator.Current).Show(viewModel, Properties.Resources.InkCartridge_ColorModeErrorTitle);
                    }

                    // Returning here keeps the unknown/known handling below from overwriting the
                    // state just set.
                    return;
                }
            }

            // Reached for an unknown cartridge, or for a known one when both enforcement flags are
            // off.
            if (InstalledCartridgeType == CartridgeType.Unknown)
            {
                // An unknown cartridge is reported as missing bidi data rather than as a
                // color-mode mismatch, so ColorModeMismatch is cleared while the error area is
                // shown.
                CartridgeBidiNotAvailable = true;
                ColorModeMismatch = false;
                InkCartridgeErrorVisibility = Visibility.Visible;
                if (!IsUpdatingPrintControl && !IsShowSplashScreenHelper)
                {
                    headerMessage = string.Format(Properties.Resources.InkCartridge_UnknownInkCartridgeMessage);
                    MessageViewModel viewModel = new MessageViewModel(headerMessage, MessageBoxButton.OK, MessageBoxImage.Hand);
                    ServiceLocatorExtension.GetUserInteractionService(BWServiceLocator.Current).Show(viewModel, Properties.Resources.InkCartridge_BiDiErrorTitle);
                }

                // Allow print using default print mode, when there are not a color set installed. ie. Cleaning cartridge.
                printButton.IsEnabled = true;
            }
            else
            {
                // Known cartridge without enforcement: every error indicator is cleared.
                printButton.IsEnabled = true;
                CartridgeBidiNotAvailable = false;
                ColorModeMismatch = false;
                InkCartridgeErrorVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns true only when supply saver or tiling is requested and a trial layout on the
        /// installed media reports none of the checked errors. The first failing check decides the
        /// outcome: it shows its message only when displayErrors is true, clears
        /// PrintOptions.SupplySaver (Tiling is left as it is) and returns false. On success the
        /// installed part and its tape color become the control's label part tape.
        /// </summary>
        private bool CheckIfSupplySaverAvailable(bool displayErrors)
        {
            // Nothing requested: returns without touching any state.
            if (!PrintOptions.SupplySaver && !PrintOptions.Tiling)
            {
                return false;
            }

            // Pre-printed design parts are rejected before the printer is consulted.
            if (PrintOptions.LabelPartInfo.IsPrePrinted)
            {
                if (displayErrors)
                {
                    _uiService.ShowError(Properties.Resources.PrintControl_CheckSupplySaver_PreprintedError);
                }

                PrintOptions.SupplySaver = false;
                return false;
            }

            // InstalledPart is null when the last supply read found nothing or did not run.
            if (InstalledPart == null)
            {
                if (displayErrors)
                {
                    _uiService.ShowError(Properties.Resources.PrintControl_CheckSupplySaver_NoPrinterError);
                }

                PrintOptions.SupplySaver = false;
                return false;
            }

            // A non-continuous (die-cut) installed part cannot be used.
            if (!InstalledPart.IsContinuous)
            {
                if (displayErrors)
                {
                    _uiService.ShowError(Properties.Resources.PrintControl_CheckSupplySaver_DieCutError);
                }

                PrintOptions.SupplySaver = false;
                return false;
            }

            var printer = _printerServices.GetPrinterByName(SelectedPrinter.PrinterName);
            // A printer that cannot be resolved is only logged; no message is shown even when
            // displayErrors is true.
            if (printer == null)
            {
                ProxyLogger.Instance.Debug($"Cannot check if supply saver is available for {SelectedPrinter.PrinterName} since IPrinter is null");
                PrintOptions.SupplySaver = false;
                return false;
            }

            // The trial layout runs on a clone limited to the first label, with the resolved
            // printer object and the control's ColorType. The live PrintOptions is changed only by
            // the SupplySaver resets below.
            var saveOptions = PrintOptions.Clone();
            saveOptions.LabelsToPrint = LabelsToPrint.FirstOnly;
            saveOptions.SelectedPrinter = printer;
            saveOptions.ColorType = ColorType;

            var printJobError = PrintJobErrors.None;

            var orientation = _printerServices.GetPartInfoOutputOrientation(PrintOptions.LabelPartInfo.Id);
            // The landscape preview surface is used if either the design part's output orientation
            // or the control's orientation is landscape; otherwise the portrait surface is used.
            if (PrintOptions.LabelPartInfo.OutputOrientation == LabelOutputOrientation.Landscape
                || ControlOrientation == PrintControl.PrintControlOrientation.Landscape)
            {
                printJobError = printControlLandscape.printPreviewLandscape.PreviewSurface.SetupSupplySaverOrTiling(saveOptions, PrintRegion);
            }
            else
            {
                printJobError = printControlPortrait.printPreviewPortrait.PreviewSurface.SetupSupplySaverOrTiling(saveOptions, PrintRegion);
            }

            // The result is a flag set, so several errors can be present at once; the checks run
            // in this order and only the first match is reported. For example, with both
            // LabelRibbonMismatch and InstalledPartTooSmall set, only a size-mismatch message
            // appears.
            if (printJobError.HasFlag(PrintJobErrors.LabelRibbonMismatch))
            {
                if (displayErrors)
                {
                    // Syranex inkjet printers have no ribbon, so they get the part-only size
                    // message here, and the ribbon-too-small check below is skipped for them.
                    if (!PrintEngine.Printing.Common.IsSyranexInkjetPrinter(SelectedPrinter?.DriverName))
                    {
                        _uiService.ShowError(Properties.Resources.PrintControl_CheckSupplySaver_PartAndRibbonSizeError);
                    }
                    else
                    {
                        _uiService.ShowError(Properties.Resources.PrintControl_CheckSupplySaver_PartSizeError);
                    }
                }

                PrintOptions.SupplySaver = false;
                return false;
            }

            // For Syranex inkjet printers a set InstalledRibbonTooSmall flag is ignored and
            // evaluation falls through to the part-size check.
            if (printJobError.HasFlag(PrintJobErrors.InstalledRibbonTooSmall) && !PrintEngine.Printing.Common.IsSyranexInkjetPrinter(SelectedPrinter?.DriverName))
            {
                if (displayErrors)
                {
                    _uiService.ShowError(Properties.Resources.PrintControl_CheckSupplySaver_RibbonSizeError);
                }

                PrintOptions.SupplySaver = false;
                return false;
            }

            if (printJobError.HasFlag(PrintJobErrors.InstalledPartTooSmall))
            {
                if (displayErrors)
                {
                    _uiService.ShowError(Properties.Resources.PrintControl_CheckSupplySaver_PartSizeError);
                }

                PrintOptions.SupplySaver = false;
                return false;
            }

            // Success adopts the installed part as the tape and clears the part mismatch flag.
            LabelPartTape = InstalledPart;
            // The tape color is mapped from the installed part's brush color through the printer
            // services.
            LabelPartTapeColor = _printerServices.GetTapeColorFromColor(InstalledPartTapeColor.BrushColor);
            InstalledLabelPartMismatch = false;

            return true;
        }

        /// <summary>
        /// Reports whether the content's length fits the installed ribbon's panel; the comparison
        /// is inclusive. With no ribbon installed it returns true and the out value stays 0.
        /// Example: an override length worth 4 inches against a 3.5 inch panel returns false with
        /// contentSizeInches = 4.
        /// </summary>
        private bool ContentFitInstalledRibbonPanelSize(LabelContent content, out double contentSizeInches)
        {
            contentSizeInches = 0d;

            if (InstalledRibbon != null)
            {
                // An override length is converted with PartDimensionInInches; otherwise the design
                // file's page length is used as is.
                if (content.OverrideLabelLength.HasValue)
                {
                    contentSizeInches = content.OverrideLabelLength.Value.PartDimensionInInches();
                }
                else
                {
                    contentSizeInches = LabelDesignFile.PartInfo.LabelPageLength;
                }

                return contentSizeInches <= InstalledRibbon.PanelLength;
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the single visible PrintRange from PrintOptions. Stored ranges collapse to one
        /// span from the smallest start to the largest end. For example, ranges 5–8 and 2–3 give
        /// 2–8, and any labels in the gap are included. With no stored ranges the span covers every
        /// label.
        /// </summary>
        private void RestorePrintControlPrintRange()
        {
            if (PrintOptions == null)
            {
                return;
            }

            if (PrintOptions.PrintRanges.Count > 0)
            {
                // Seeds chosen so that the first range always replaces both values.
                int newStart = int.MaxValue;
                int newEnd = -1;

                foreach (var print in PrintOptions.PrintRanges)
                {
                    if (print.StartLabel < newStart)
                    {
                        newStart = print.StartLabel;
                    }

                    if (print.EndLabel > newEnd)
                    {
                        newEnd = print.EndLabel;
                    }
                }

                // The existing PrintRange object is updated in place in this branch, while the
                // else branch replaces it.
                PrintRange.StartLabel = newStart;
                PrintRange.EndLabel = newEnd;
            }
            else
            {
                PrintRange = new ReversablePrintRange();
                PrintRange.StartLabel = 1;
                // With a counter the end is the counter's label count; otherwise it is the number
                // of printable labels.
                PrintRange.EndLabel = PrintOptions.HasCounter ? CounterNumberOfLabels : PrintableLabelsCount;
            }

            ResetCustomPrintRange();
        }

        /// <summary>
        /// Refresh order matters. Supplies are read while the splash screen is up, and the splash
        /// is disposed before the cartridge check, which uses its own wait state. The supply saver
        /// check then runs without messages and may clear SupplySaver, and only then is the preview
        /// redrawn against the new state.
        /// </summary>
        private void OnRefreshInstalledPart(object sender, RoutedEventArgs e)
        {
            using (var splashScreenHelper = new SplashScreenHelper(ApplicationBase.MainWindowHandleForSingleton))
            {
                splashScreenHelper.Show(() =>
                {
                    return CenteredCircularProgressBar.Create(Properties.Resources.PrintControl_CheckingSuppliesSplashScreen);
                });

                // Check for an installed supply
                ProcessInstalledPrinterSupply();
            }

            if (AlternateColorHelper.PrinterSupportsAlternateColorSets(SelectedPrinter?.DriverName))
            {
                // Check for installed cartridge type
                ProcessInstalledCartridgeWithBidi();
            }

            // displayErrors is false so a refresh never pops messages; the boolean result is
            // ignored and only the SupplySaver side effect matters here.
            CheckIfSupplySaverAvailable(false);
            RefreshPreview();
        }

        /// <summary>
        /// Marks the event handled and clears the custom ranges before checking the args type.
        /// Event args of any other type therefore leave CustomPrintRanges empty and the main range
        /// unchanged.
        /// </summary>
        private void OnPrintRangeChanged(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            CustomPrintRanges.Clear();

            PrintRangeChangedEventArgs args = e as PrintRangeChangedEventArgs;
            if (args == null)
            {
                return;
            }

            foreach (var printRange in args.CustomPrintRanges)
            {
                // Each incoming range is copied into a new ReversablePrintRange, so later edits to
                // the event's objects do not reach CustomPrintRanges.
                var reversablePrintRange = new ReversablePrintRange
                {
                    StartLabel = printRange.StartLabel,
                    EndLabel = printRange.EndLabel
                };

                CustomPrintRanges.Add(reversablePrintRange);
            }

            SetPrintRange(args.PrintRange);
        }

        /// <summary>
        /// First resets every supply field to a "nothing known" state. It then reads supply info
        /// only for a selected printer that is in PrintersSource and reports Ready, and afterwards
        /// always runs the mismatch and error checks. A skipped or failed read therefore leaves a
        /// null part and ribbon, a default TapeColor and ECutCapability.None for those checks to
        /// see.
        /// </summary>
        private void ProcessInstalledPrinterSupply()
        {
            OutOfMedia = false;
            OutOfRibbon = false;
            MediaInstalled = true;
            RibbonInstalled = true;
            InvalidMedia = false;
            InstalledRibbonMismatch = false;
            FlashManualPartInstalled = false;
            _hasCutterJamError = false;
            _hasBatteryLowError = false;
            _hasLockLeverOpenError = false;
            _hasLeadingEdgeError = false;
            _hasSubstrateStallError = false;
            // The printer-level error fields were set directly, so the bound properties are raised
            // here to refresh the UI.
            NotifyPropertyChanged(nameof(PrinterLevelErrorVisibility));
            NotifyPropertyChanged(nameof(PrinterLevelErrorMessage));
            InstalledPart = null;
            InstalledRibbon = null;
            InstalledPartTapeColor = new TapeColor();
            InstalledCutCapability = ECutCapability.None;
            _nativeBiDi = null;

            SupplyInfo supplyInfo = null;
            if (SelectedPrinter != null)
            {
                // Status is re-queried so that the Ready test below uses the printer's current
                // state.
                SelectedPrinter.Status = _printerServices.GetPrinterStatus(SelectedPrinter.PrinterName);
            }

            if (SelectedPrinter != null && PrintersSource.PrintersList.Contains(SelectedPrinter) && SelectedPrinter.Status == PrinterStatus.Ready)
            {
                // Wait a bit to parse printer if the printer is currently being parsed by another process
                bool parseTooLong = false;
                // Polls every 100 ms for up to 49 checks (about 4.9 seconds) while another read
                // holds _isParsingPrinter; Thread.Sleep blocks the calling thread during the wait.
                // On timeout the read is skipped and supplyInfo stays null.
                int numChecks = 0;
                while (_isParsingPrinter)
                {
                    System.Threading.Thread.Sleep(100); //100 milliseconds
                    numChecks++;

                    if (!_isParsingPrinter)
                    {
                        break;
                    }

                    // timeout after 4.9 seconds
                    if (numChecks == 49)
                    {
                        parseTooLong = true;
                        break;
                    }
                }

                if (!parseTooLong)
                {
                    // The flag is raised around the read so that a concurrent call waits in the
                    // loop above instead of reading the printer at the same time.
                    _isParsingPrinter = true;
                    supplyInfo = _printerServices.GetSupplyInfoFromPrinter(SelectedPrinter.PrinterName, true);
                    _isParsingPrinter = false;
                }

                if (supplyInfo != null)
                {
                    InstalledPart = supplyInfo.LabelPartInfo;
                    // A missing tape color keeps the default TapeColor set during the reset.
                    if (supplyInfo.TapeColor != null)
                    {
                        InstalledPartTapeColor = supplyInfo.TapeColor;
                    }

                    InstalledRibbon = supplyInfo.RibbonInfo;
                    InstalledCutCapability = supplyInfo.CutCapability;

                    // On an S3700 the reported cut capability is overridden to NoCut when the
                    // print region contains cut entities.
                    if (PrintRegion != null && PrintRegion.ContainsCutEntities() && PrintEngine.Printing.Common.IsSyranexS3700Printer(SelectedPrinter.DriverName))
                    {
                        InstalledCutCapability = ECutCapability.NoCut;
                    }

                    BiDiInfo = supplyInfo.NativeBiDi;
                }
            }

            // These checks run whether or not supply info was read, so each one sees either fresh
            // data or the reset state.
            CheckForInstalledPartMismatch();
            CheckForInstalledRibbonMismatch();
            CheckForCutObjectsError();
            CheckForFlashManualPartInstalled();
            CheckForSpecificPrinterErrorStatus();
            CheckForRibbonPanelError();
            SetI7500Dpi();

            if (PrintEngine.Printing.Common.IsSyranexJ7300Printer(SelectedPrinter?.DriverName))
            {
                // The J7300 quality control is fed from a database looked up through the service
                // locator; the null-conditional access can pass null when no locator is available.
                SetupInkjetPrintQualityControl(BWServiceLocator.Current?.GetInkjetPrintQualityModeDatabases().J7300PrintQualityDataBase);
            }
            else if (PrintEngine.Printing.Common.IsSyranexM811JPrinter(SelectedPrinter?.DriverName))
            {
                // M811J quality modes come from the printer's bidi data; when none are reported a
                // single "Default" mode is offered.
                SetupInkjetPrintQualityControlFromPicl(BiDiInfo?.AvailablePrintQualityModes?.Length > 0 ? BiDiInfo.AvailablePrintQualityModes : new string[] { "Default" });

                // All PICL commands should be complete before changing language, so waiting until
                // after GetSupplyInfoFromPrinter to change the language.
                string language = M811JLanguageMapper.GetM811JLanguageCode(CultureInfo.CurrentUICulture);
                _printerServices.SetM811JPrinterLanguage(SelectedPrinter.PrinterName, language);
            }
        }

        /// <summary>
        /// A lighter refresh that only updates bidi data and DPI. Unlike
        /// ProcessInstalledPrinterSupply, it does not check PrintersSource membership, does not
        /// wait on _isParsingPrinter and resets no supply fields. It clears _isParsingPrinter after
        /// its read.
        /// </summary>
        private void RefreshBidi()
        {
            _nativeBiDi = null;

            SupplyInfo supplyInfo = null;
            if (SelectedPrinter != null)
            {
                SelectedPrinter.Status = _printerServices.GetPrinterStatus(SelectedPrinter.PrinterName);
            }

            if (SelectedPrinter != null && SelectedPrinter.Status == PrinterStatus.Ready)
            {
                supplyInfo = _printerServices.GetSupplyInfoFromPrinter(SelectedPrinter.PrinterName, true);
                _isParsingPrinter = false;

                if (supplyInfo != null)
                {
                    // If the read returns null, BiDiInfo keeps whatever value it already had.
                    BiDiInfo = supplyInfo.NativeBiDi;
                }

                // A DPI of 0 is ignored; a non-zero value is pushed to both the selected printer
                // and the design file so that both agree.
                if (BiDiInfo != null && BiDiInfo.DotsPerInch != 0)
                {
                    SelectedPrinter.PrinterDPI = BiDiInfo.DotsPerInch;
                    LabelDesignFile.PrinterDPI = BiDiInfo.DotsPerInch;
                }
            }
        }

        /// <summary>
        /// Re-checks the cartridge after the printer popup closes, except while the
        /// SelectPrinterControl that raised it is refreshing its printer list. A source that is not
        /// a SelectPrinterControl also triggers the check.
        /// </summary>
        private void OnPrinterSelectionPopupClosed(object sender, RoutedEventArgs e)
        {
            if (AlternateColorHelper.PrinterSupportsAlternateColorSets(SelectedPrinter?.DriverName))
            {
                var selectPrinterControl = e?.OriginalSource as SelectPrinterControl;
                if (selectPrinterControl == null || (selectPrinterControl != null && !selectPrinterControl.IsRefreshingPrinters))
                {
                    // Check for installed cartridge type
                    ProcessInstalledCartridgeWithBidi();
                }
            }
        }

        /// <summary>
        /// Chooses the expected (displayed) cartridge and shows or hides the cartridge control.
        /// With _enforceAllCartridgeMismatches, an alternate color set used with ColorType.None
        /// sets the expectation from that set, and any other case expects AITextLabels. With only
        /// _enforceAlternateColorMismatches it is always AITextLabels. With neither flag,
        /// ProcessInstalledCartridgeWithBidi makes the displayed type follow the installed one.
        /// </summary>
        private void SetupInkCartridgeControl(string selectedPrinterName, ColorType colorType, Guid? alternateColorSetId)
        {
            // When the app is not cartridge-capable, the helper has already reset the control
            // state.
            if (HideInkCartridgeControlForNonSupportedApp())
            {
                return;
            }

            if (AlternateColorHelper.PrinterSupportsAlternateColorSets(selectedPrinterName))
            {
                // Expected Cartridge changes based on the color set in use, defaults to 'AITextLabels' when coloe set is not available or supported on current printer
                if (_enforceAllCartridgeMismatches)
                {
                    if (colorType == ColorType.None && alternateColorSetId.HasValue)
                    {
                        DisplayedCartridgeType = CartridgeColorSetHelper.ExpectedCartridgeTypeForColorSet(selectedPrinterName, alternateColorSetId.Value);
                    }
                    else
                    {
                        DisplayedCartridgeType = CartridgeType.AITextLabels;
                    }

                }
                else if (_enforceAlternateColorMismatches)
                {
                    DisplayedCartridgeType = CartridgeType.AITextLabels;
                }

                // Check for cartridge type for only supported printers, which have a fallback ColorDefinations.
                ProcessInstalledCartridgeWithBidi();

                // The control is made visible only after the cartridge check, so it shows the
                // just-computed state.
                InkCartridgeControlVisibility = Visibility.Visible;
            }
            else
            {
                // It's a rare case that a cartridge is installed with this printer.
                InkCartridgeControlVisibility = Visibility.Collapsed;
                InkCartridgeErrorVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns true after hiding the cartridge control and error and resetting
        /// DisplayedCartridgeType to AITextLabels when InkCartridgeSupportedApp is false; callers
        /// then stop.
        /// </summary>
        private bool HideInkCartridgeControlForNonSupportedApp()
        {
            // we don't need the ink cartridge control for any app other than Syranex People/Data
            if (!InkCartridgeSupportedApp)
            {
                InkCartridgeControlVisibility = Visibility.Collapsed;
                InkCartridgeErrorVisibility = Visibility.Collapsed;
                DisplayedCartridgeType = CartridgeType.AITextLabels;
                return true;
            }

            return false;
        }

        private void SetInkjectPrintQualityControlVisibility()
        {
            // Visible only for J7300 or M811J drivers; a null printer yields false through the
            // null-conditional calls.
            IsPrintQualityModeControlVisible = PrintEngine.Printing.Common.IsSyranexJ7300Printer(_selectedPrinter?.DriverName) || PrintEngine.Printing.Common.IsSyranexM811JPrinter(_selectedPrinter?.DriverName);
        }

        /// <summary>
        /// Returns true only when every gate passes and InstalledLabelPartMismatch is already set.
        /// The gates are: an RFID printer, a job not stored on the printer, an installed RFID part
        /// and a non-custom design part. In that case it shows the three-line warning and records
        /// the installed and design part numbers. Any exception, including one from a null
        /// InstalledPart or PrintOptions, is logged and treated as no mismatch.
        /// </summary>
        private bool IsRfidPartMismatch()
        {
            try
            {
                if (!PrintOptions.IsRfidPrinter || this.StorePrintJobOnPrinter || !InstalledPart.IsRfidPart || PrintOptions.LabelPartInfo.IsCustom)
                {
                    return false;
                }

                if (InstalledLabelPartMismatch)
                {
                    MessageViewModel viewModel = new MessageViewModel(
                                                                        string.Join(
                                                                            Environment.NewLine,
                                                                            new[] {
                                                                                    Properties.Resources.RfidPartMismatch_Line1,
                                                                                    Properties.Resources.RfidPartMismatch_Line2,
                                                                                    Properties.Resources.RfidPartMismatch_Line3
                                                                                    }),
                                                                        MessageBoxButton.OK,
                                                                        MessageBoxImage.Hand);

                    ServiceLocatorExtension.GetUserInteractionService(BWServiceLocator.Current).Show(viewModel, Properties.Resources.IncorrectPartDetected);

                    string label = $"Installed part: {InstalledPart.DefaultYNumber}, Design file part: {PrintOptions.LabelPartInfo.DefaultYNumber}";
                    _analyticsService.TrackEvent("Print page. RFID Part Mismatch", label);

                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return false;
            }
        }

        private void OnPrinterRefreshPrintModeOptions(object sender, RoutedEventArgs e)
        {
            SettingsUserControl.SettingsControl.RefreshPrintModeOptions();
        }

        /// <summary>
        /// Reads the installed cartridge type over bidi and reevaluates the mismatch state. A null
        /// printer gives Unknown without contacting anything.
        /// </summary>
        private void ProcessInstalledCartridgeWithBidi()
        {
            if (!InkCartridgeSupportedApp)
            {
                return;
            }

            if (SelectedPrinter == null)
            {
                InstalledCartridgeType = CartridgeType.Unknown;
            }
            else
            {
                // The wait state wraps the bidi query, so the UI shows busy while the printer is
                // queried.
                using (WaitStateManager.StartWaitState())
                {
                    InstalledCartridgeType = CartridgeColorSetHelper.GetCartridgeTypeFromPrinterBidi(_printerServices, SelectedPrinter.DriverName);
                }
            }

            if (!_enforceAllCartridgeMismatches && !_enforceAlternateColorMismatches) // Overriding the warning message until PressReady App is feature ready.
            {
                // Without enforcement the expected type simply mirrors the installed one, falling
                // back to AITextLabels when unknown, so no mismatch can be reported.
                DisplayedCartridgeType = InstalledCartridgeType != CartridgeType.Unknown ? InstalledCartridgeType : CartridgeType.AITextLabels;
            }

            CheckForInstalledInkMismatch();
        }

        /// <summary>
        /// Resets the print mode to its default only when the driver name changes (compared
        /// case-insensitively) and the current design file has a stored last print mode. Two null
        /// names count as equal, so nothing is reset.
        /// </summary>
        private void ResetPrintModeOnInkjetFamilyChange(string previousDriverName, string newDriverName)
        {
            if (!string.Equals(previousDriverName, newDriverName, StringComparison.OrdinalIgnoreCase))
            {
                if (_designFileLastPrintModeOptXref.ContainsKey(_currentDesignFileHash))
                {
                    SelectedPrintModeOption = GetDefaultPrintModeOption();
                }
            }
        }

        private void ResetCutOptionOnPrinterChange(string previousDriverName, string newDriverName)
        {
            bool hasChangedPrinterDriver = !string.Equals(previousDriverName, newDriverName, StringComparison.OrdinalIgnoreCase);
            // "Cut after job" means any end-of-job option other than None, PreCut or Perforator.
            bool hasCutAfterJobSelected =
                PrintOptions.EndOfJobCutOption != EndOfJobCutOption.None
                && PrintOptions.EndOfJobCutOption != EndOfJobCutOption.PreCut
                && !(PrintOptions.EndOfJobCutOption == EndOfJobCutOption.Perforator);

            // On a driver change such an option is cleared both in PrintOptions and, when present,
            // in the saved common settings, so it does not carry over to the new printer.
            if (hasChangedPrinterDriver && hasCutAfterJobSelected)
            {
                PrintOptions.EndOfJobCutOption = EndOfJobCutOption.None;

                if (_commonSettings != null)
                {
                    _commonSettings.EndOfJobCutOption = EndOfJobCutOption.None;
                    _commonSettings.SaveToStorage();
                }
            }
        }

        /// <summary>
        /// Unsubscribes only if subscribed, then records the unsubscribed state. It detaches from
        /// the PrintOptions and PrintRange instances current at call time, so it pairs with
        /// AddPropertyChangedHandlers while those objects stay the same.
        /// </summary>
        private void RemovePropertyChangedHandlers()
        {
            if (_addedHandlers)
            {
                PrintOptions.PropertyChanged -= PrintOptions_PropertyChanged;
                PrintRange.PropertyChanged -= PrintRange_PropertyChanged;
            }
            _addedHandlers = false;
        }

        /// <summary>
        /// The _addedHandlers guard prevents a second subscription, which would make each change
        /// notification run the handler twice.
        /// </summary>
        private void AddPropertyChangedHandlers()
        {
            if (!_addedHandlers)
            {
                PrintOptions.PropertyChanged += PrintOptions_PropertyChanged;
                PrintRange.PropertyChanged += PrintRange_PropertyChanged;
            }
            _addedHandlers = true;
        }

        /// <summary>
        /// True when supply saver or tiling is on and the printer reports Ready; it checks status
        /// only and does not repeat the layout checks of CheckIfSupplySaverAvailable.
        /// </summary>
        private bool HasValidSupplySaverOrTilingSettings()
        {
            if (PrintOptions.SupplySaver || PrintOptions.Tiling)
            {
                if (_printerServices.GetPrinterStatus(SelectedPrinter?.PrinterName) == PrinterStatus.Ready)
                {
                    return true;
                }
            }

            return false;
        }

        private void PrintControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Becoming visible recomputes label copies and quantity; hiding detaches the change
            // handlers. This handler does not re-attach them on show.
            if ((bool)e.NewValue)
            {
                LabelCopiesChanged();
                LabelQuantityChanged();
            }
            else
            {
                RemovePropertyChangedHandlers();
            }
        }

        /// <summary>
        /// Applies the printer's tear-off setting from PICL device records, for drivers whose name
        /// contains "M611" (a case-sensitive match). When no record matches, nothing changes,
        /// including _isTearOff.
        /// </summary>
        public void MapPiclPropertiesToAdvancedSettings(DeviceRecord[] deviceRecords)
        {
            if (SelectedPrinter?.DriverName == null || !SelectedPrinter.DriverName.Contains("M611"))
            {
                return;
            }

            var trueValue = deviceRecords.FirstOrDefault(d => PropertyKeys.FirmwareDriverSubstrateIsTearoffPropertyKey.Matches(d.Component, d.GUID));

            if (trueValue != null && PropertyKeys.FirmwareDriverSubstrateIsTearoffPropertyKey.Matches(trueValue.Component, trueValue.GUID))
            {
                var tearOff = deviceRecords.FirstOrDefault(d => PropertyKeys.FirmwareDriverSubstrateIsTearoffPropertyKey.Matches(d.Component, d.GUID));
                bool isTearOff = false;

                if (tearOff != null)
                {
                    // A value that is missing or not parseable as a boolean leaves isTearOff
                    // false, which clears IsTearOff on the settings model.
                    bool.TryParse(tearOff.Value, out isTearOff);
                }

                if (isTearOff && SettingsUserControl != null && SettingsUserControl.AdvancedSettingsModel != null)
                {
                    // Tear-off forces the PreCut end-of-job option in the dialog's options.
                    SettingsUserControl.AdvancedSettingsModel.PrintOptions.EndOfJobCutOption = EndOfJobCutOption.PreCut;
                    SettingsUserControl.AdvancedSettingsModel.IsTearOff = true;
                }
                else if (SettingsUserControl != null && SettingsUserControl.AdvancedSettingsModel != null)
                {
                    SettingsUserControl.AdvancedSettingsModel.IsTearOff = false;
                }

                this._isTearOff = isTearOff;
            }
        }

        #region Advanced Settings Button

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, the driver's own properties dialog opens in
        /// either of two cases. One is continuous media on a printer that is neither the J7300 nor
        /// a direct printer; the other is any J5000, J2000 or J4000. Every other case edits a copy
        /// of PrintOptions in the in-app dialog with the change handlers detached, and re-attaches
        /// them afterwards whether the dialog was accepted or cancelled.
        /// </summary>
        private void advancedSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedPrinter.PrinterId != PrintEngine.Common.Framework.Constants.J7300PrinterID &&
                 !SelectedPrinter.IsDirectPrinter &&
                 PrintOptions.LabelPartInfo.IsContinuous ||
                (SelectedPrinter.PrinterId == PrintEngine.Common.Framework.Constants.J5000PrinterID ||
                 SelectedPrinter.PrinterId == PrintEngine.Common.Framework.Constants.J2000PrinterID ||
                 SelectedPrinter.PrinterId == PrintEngine.Common.Framework.Constants.J4000PrinterID))
            {
                EditPrintProperties();
                return;
            }

            // Handlers are detached so that preparing the dialog's copy does not fire PrintOptions
            // or PrintRange change handling.
            RemovePropertyChangedHandlers();
            UpdatePrintAdjustmentsForSelectedPrinter();
            CheckCutOptionSettingWithPrintJobLength();

            PrintOptions advancedSettingsPrintOptions = GetAdvancedSettingsPrintOptions();
            SetAdvancedSettingsCommonSettings(advancedSettingsPrintOptions);
            CreateAdvancedSettingsUserControl(advancedSettingsPrintOptions);

            // A true result means the user accepted; only then are the edited options copied back.
            if (this.GetUiService().Show(SettingsUserControl, Properties.Resources.PrintAdvancedSettingsControl_AdvancedSettings))
            {
                // The notice appears only for extended-options printers whose post-print settings
                // differ from the current ones, and not in the PrintStation application.
                if (_isExtendedPrintOptionsPrinter && !advancedSettingsPrintOptions.ArePostPrintSettingsUnchangedFrom(PrintOptions) && BWServiceLocator.Current.GetInstance<ApplicationBase>().Id != ApplicationConstants.PRINTSTATION)
                {
                    this.GetUiService().ShowMessage(Properties.Resources.PrintAdvancedSettingsControl_SaveAdvancedSettingsToVelmenixFile, Properties.Resources.PrintAdvancedSettingsControl_PrinterSettings, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }

                // Analytics runs before CopyTo so it can compare the old PrintOptions with the
                // edited copy.
                ExtendedPrintOptions.TrackAnalytics_SavedWithChanges(_analyticsService, PrintOptions, advancedSettingsPrintOptions);

                _isPrinterSettingsDialogFirstInstance = false;
                UpdateJ7300DriverPrintSettings(advancedSettingsPrintOptions);
                SetAdvancedSettingsAnalytics(advancedSettingsPrintOptions);
                // Speeds entered in millimetres are converted to inches on the copy before it is
                // copied over, so PrintOptions stores inches.
                ExtendedPrintOptionsHelper.SetSpeedValuesToInchesForUserSelectedMmUnit(advancedSettingsPrintOptions, SelectedPrinter);
                ExtendedPrintOptions.SetUserPostPrintOperation(SelectedPrinter, advancedSettingsPrintOptions);
                advancedSettingsPrintOptions.CopyTo(PrintOptions);
                PrintOptions.HasPrintOffsetBeenApplied = true;
                CheckForRibbonPanelError();
                CheckCutOptionSettingWithPrintJobLength();
                SetAdvancedSettingsCommonSettings(PrintOptions);
                DetermineMirrorLabelWarning(LabelPartTape);
                UpdateLabelDesignFilePersistedPrintOptionsForI7500andI4311();
                // Rotate180 is persisted only when the driver supports 180-degree rotation;
                // otherwise false is stored.
                LabelDesignFile.PersistedPrintOptions.Rotate180 = Is180Rotatable(_selectedPrinter?.DriverName) ? PrintOptions.Rotate180 : false;
                LabelDesignFile.PersistedPrintOptions.MirrorPrint = PrintOptions.MirrorPrint;
            }
            else
            {
                // On cancel the same speed conversion is still applied, but only to the copy,
                // which is then discarded.
                ExtendedPrintOptionsHelper.SetSpeedValuesToInchesForUserSelectedMmUnit(advancedSettingsPrintOptions, SelectedPrinter);
            }

            AddPropertyChangedHandlers();
        }

        /// <summary>
        /// Copies the post-print energy, speed, cut, accessory, mode and row settings into the
        /// design file's persisted options, only for extended-options printers.
        /// </summary>
        private void UpdateLabelDesignFilePersistedPrintOptionsForI7500andI4311()
        {
            if (_isExtendedPrintOptionsPrinter)
            {
                LabelDesignFile.PersistedPrintOptions.PostPrintEnergyValue = PrintOptions.PostPrintEnergyValue;
                LabelDesignFile.PersistedPrintOptions.PostPrintSpeedValue = PrintOptions.PostPrintSpeedValue;
                LabelDesignFile.PersistedPrintOptions.PostPrintUsePrinterSettings = PrintOptions.PostPrintUsePrinterSettings;
                LabelDesignFile.PersistedPrintOptions.EndOfJobCutOption = PrintOptions.EndOfJobCutOption;
                LabelDesignFile.PersistedPrintOptions.PostPrintAccessoryTypeInstalled = PrintOptions.PostPrintAccessoryTypeInstalled;
                LabelDesignFile.PersistedPrintOptions.PostPrintUserSelectedMode = PrintOptions.PostPrintUserSelectedMode;
                LabelDesignFile.PersistedPrintOptions.PostPrintUserSelectedPeelMode = PrintOptions.PostPrintUserSelectedPeelMode;
                LabelDesignFile.PersistedPrintOptions.PostPrintCutAfterRowValue = PrintOptions.PostPrintCutAfterRowValue;
                LabelDesignFile.PersistedPrintOptions.PostPrintPerfAfterRowValue = PrintOptions.PostPrintPerfAfterRowValue;
            }
        }

        /// <summary>
        /// Each J7300 driver field is updated only when it already holds a value; a null field
        /// stays null and is not started by this method.
        /// </summary>
        private void UpdateJ7300DriverPrintSettings(PrintOptions printOptions)
        {
            if (_isJ7300DriverMirroredPrint != null)
            {
                _isJ7300DriverMirroredPrint = printOptions.MirrorPrint;
            }
            if (_isJ7300DriverRotated180 != null)
            {
                _isJ7300DriverRotated180 = printOptions.Rotate180;
            }
            if (_j7300DriverCutOption != null)
            {
                _j7300DriverCutOption = printOptions.EndOfJobCutOption;
            }
        }
        #endregion
    }
}
