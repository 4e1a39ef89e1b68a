/*
 * Handles the print button by checking for an RFID part mismatch and showing a modal spinner, then
 * doing the rest on a worker thread through Task.Run. That thread chooses between two routes:
 * sending the VELMENIX file straight to the printer after the print engine accepts it, or
 * rendering the job through SendToDoPrint and DoPrint. Any step that touches UI elements, dialogs
 * or the OnBeforePrint/OnAfterPrint handlers is marshalled through Dispatcher.Invoke. The
 * _printSpinner field is shared between ShowPrintSpinner, IsWraptorJobNamed and the final cleanup.
 * The helpers at the end copy and restore region label contents by index and prepare each region's
 * entities for export at the label's DPI.
 */
extern alias PE;
extern alias PEConfirmation;

using TORVOVO.Common.Components.AEPPSupport;
using TORVOVO.Common.Components.Helpers;
using TORVOVO.Common.Components.Properties;
using TORVOVO.Common.Native;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.Services;
using TORVOVO.Enterprise.Contracts;
using TORVOVO.Presentation;
using TORVOVO.Presentation.Controls.ProgressBar_Control;
using TORVOVO.Presentation.Helpers;
using TORVOVO.ShellAppCommunication.AddInView;
using PE::PrintEngine.Common;
using PrintEngine.LabelEditor;
using PrintEngine.LabelPartsDB;
using PrintEngine.Logging;
using PrintEngine.Printing;
using PrintEngine.PrinterServices;
using PrintEngine.PrinterSpecificInfo;
using PrintEngine.UDF;
using PrintEngine.UDF.DataAdapters;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using PrintEngine.Printing.Direct;
using System.Windows.Markup;
using System.IO;

namespace TORVOVO.Common.Components
{
    public partial class PrintControl : VELMENIXUserControl, INotifyPropertyChanged, IDataErrorInfo
    {
        private async void OnPrintButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // A mismatch returns before the spinner exists, so the finally block finds either
                // no spinner or an earlier one.
                if (this.IsRfidPartMismatch())
                {
                    return;
                }
                ShowPrintSpinner();
                await Task.Run(() =>
                {
                    // Any missing printer, printer name, design file or options ends the job
                    // quietly, and the finally block still closes the spinner.
                    if (SelectedPrinter == null || SelectedPrinter.PrinterName == null || LabelDesignFile == null || PrintOptions == null)
                        return;

                    // Reset on every click so that a Fix_Label choice from an earlier print does
                    // not carry into this one.
                    IsFixUnsupportedObject = false;

                    bool printEngineValidatedTheJob = false;
                    // Zero means no dialog choice was made. It stays zero when the validation
                    // branch is skipped or throws, so only the ordinary SendToDoPrint path
                    // remains.
                    var unsupportedObjectDialogResult = 0;
                    try
                    {
                        // Only the A6200 driver or an explicit store-on-printer request asks the
                        // print engine whether the VELMENIX file itself can be sent. Every other
                        // printer goes to SendToDoPrint.
                        if (PrintEngine.Printing.Common.IsWraptorA6200Printer(SelectedPrinter.DriverName)
                            || StorePrintJobOnPrinter
                            )
                        {
                            // Runs on the UI thread. The out value is the user's choice about
                            // unsupported objects, which is checked below against Cancel_Print and
                            // Fix_Label.
                            printEngineValidatedTheJob = this.Dispatcher.Invoke(() => AEPPSupportHelper.CanItSendVELMENIXFileToThePrinter(
                                SelectedPrinter,
                                this.LabelDesignFile,
                                _printerServices,
                                _commonSettings,
                                out unsupportedObjectDialogResult));
                        }
                    }
                    catch (Exception exception)
                    {
                        // The error is logged and swallowed, so printEngineValidatedTheJob stays
                        // false and the job falls through to the rendered path.
                        ProxyLogger.Instance.Error("Error in CanItSendVELMENIXFileToThePrinter()",
                            exception);
                    }
                    if (unsupportedObjectDialogResult != 0)
                    {
                        SendNotSupportedErrorsAnalytics(unsupportedObjectDialogResult);
                    }
                    // The cut-size check applies only when the printer supports extended options,
                    // storing on the machine is selected and an end-of-job cut is requested.
                    if (!(ExtendedPrintOptions is ExtendedPrintOptionsNotSupported))
                    {
                        if (PrintOptions.PostPrintUserSelectedMode == PostPrintUserSelectedMode.StoreOnMachine && PrintOptions.EndOfJobCutOption != EndOfJobCutOption.NoCut)
                        {
                            if (!this.Dispatcher.Invoke(() =>
                            {
                                // This call updates IsCutAtEndOfJobSinceLabelTooSmall, which is
                                // read on the next line, so it must run first.
                                IsLabelTooSmallForCutOption();
                                if (IsCutAtEndOfJobSinceLabelTooSmall)
                                {
                                    // The minimum length and its unit label both follow
                                    // UnitOfMeasure, so the message always pairs a number with the
                                    // unit it was measured in.
                                    var minLabelLength = UnitOfMeasure == RulerUnit.Inches
                                        ? MIN_LABEL_LENGTH_FOR_CUT_OPTION_INCHES
                                        : MIN_LABEL_LENGTH_FOR_CUT_OPTION_MM;
                                    var unit = UnitOfMeasure == RulerUnit.Inches
                                    ? Properties.Resources.UnitsIndicationLabel_InchesShortForm
                                    : Properties.Resources.UnitsIndicationLabel_MillimetersShortForm;
                                    var errorMessageForI7500 = string.Format(Properties.Resources.PrintCopiesControl_CutAtEndOfLabelErrorMessageForI7500, minLabelLength, unit);
                                    var msgBoxRes = _messageService.ShowWith2DynamicButtons(null,
                                    errorMessageForI7500,
                                    Properties.Resources.AdvancedSettings_Label_Size_Too_Small_Title,
                                    Properties.Resources.AdvancedSettings_Proceed_Anyway_Button, null,
                                    Properties.Resources.AdvancedSettings_Go_To_Advanced_Settings, advancedSettingsButton_Click, MessageBoxImage.Warning);

                                    // Cancel or No makes the lambda return false, and the
                                    // enclosing if then ends the whole print. Only "Proceed
                                    // anyway" continues.
                                    if (msgBoxRes == MessageBoxResult.Cancel || msgBoxRes == MessageBoxResult.No)
                                    {
                                        return false;
                                    }
                                }
                                return true;
                            })) { return; }
                        }
                    }

                    // Sums the printable quantity of every region. For example, regions yielding 4
                    // and 6 labels give 10 pages.
                    var totalNumberOfPages = LabelDesignFile.UDFDesign.Regions.Sum(x => x.LabelContents.GetPrintableLabelQty());
                    // Assigned on the UI thread, like the other option changes made from this
                    // worker.
                    Dispatcher.Invoke(() => PrintOptions.TotalNumberOfPages = totalNumberOfPages);

                    // Stored on the design file so the direct path can read the locked options
                    // from PersistedPrintOptions for analytics.
                    LabelDesignFile.PersistedPrintOptions = PrintOptions;

                    // This is the direct route. It always returns at its end and never reaches
                    // SendToDoPrint.
                    if (printEngineValidatedTheJob)
                    {
                        if (this.OnBeforePrint != null)
                        {
                            var args = new System.ComponentModel.CancelEventArgs(false);
                            // Handlers run on the UI thread. If any handler sets Cancel, the job
                            // stops before anything is saved, sent or tracked.
                            this.Dispatcher.Invoke(() => { this.OnBeforePrint(this, args); });
                            if (args.Cancel)
                            {
                                return;
                            }
                        }

                        // Here we know the VELMENIX file can be printed to printer.
                        LabelDesignFile.WasPrintEngineValidated = true;

                        // Print-to-file printers write the file to disk instead of sending it. A
                        // failed save raises the error event when one was produced, then returns
                        // and skips the analytics.
                        if (SelectedPrinter.IsPrintToFilePrinter())
                        {
                            PrintToFileErrorEventArgs printToFileErrorEventArgs;
                            if (!PrintToFileHelper.SaveVELMENIXFileToDisk(
                                PrintOptions.Clone(),
                                LabelDesignFile,
                                _commonSettings,
                                out printToFileErrorEventArgs))
                            {
                                if (printToFileErrorEventArgs != null)
                                {
                                    this.RaiseEvent(printToFileErrorEventArgs);
                                }
                                return;
                            }
                        }
                        else
                        {
                            // we need to give the user an option to name the job before printing. return if they cancel.
                            if (PrintEngine.Printing.Common.IsWraptorPrinter(SelectedPrinter.DriverName) && !IsWraptorJobNamed()) { return; }

                            this.Dispatcher.Invoke(() =>
                            {
                                // Opens the direct-print popup and starts the notification helper
                                // with PrintToPrinterAsVELMENIXFile as its callback. This call
                                // does not wait, so the analytics below run right after the send
                                // begins.
                                DirectPrintDialogPopup.IsOpen = true;
                                directPrintNotificationHelper.Start(PrintToPrinterAsVELMENIXFile);
                            });
                        }

                        // The super event groups the four store-on-printer events that follow.
                        using (_analyticsService.StartSuperEvent("Store on Printer"))
                        {
                            _analyticsService.TrackEvent(
                                "Stored on Printer",
                                "ID: " + this.LabelDesignFile.LabelDesignFileId + ", Printer: " + SelectedPrinter.DriverName,
                                null);
                            _analyticsService.TrackEvent(
                                "Store on Printer file type",
                                "ID: " + this.LabelDesignFile.LabelDesignFileId + ", File Type: VELMENIX",
                                null);
                            _analyticsService.TrackEvent(
                                "Store on Printer Settings locked",
                                this.LabelDesignFile.PersistedPrintOptions.GetLockedOptions(),
                                null);

                            // Adds up each range's Subtotal. For example, ranges of 5 and 3 labels
                            // report 8.
                            var labelsPrinted = PrintOptions.PrintRanges.Aggregate(0, (current, range) => current + range.Subtotal);

                            _analyticsService.TrackEvent(
                                "Store on Print - number of labels",
                                labelsPrinted.ToString(),
                                null);

                            this.ReportLabelContentDetails(true);
                        }
                        ExtendedPrintOptions.TrackAnalytics_OnPrintOrStore(_analyticsService, PrintOptions);
                        return;
                    }

                    // Cancel_Print is honoured only here, on the rendered route, after the direct
                    // route has already been ruled out.
                    if (unsupportedObjectDialogResult == UnsupportedObjectsDialog.Cancel_Print)
                    {
                        return;
                    }

                    // Choosing Fix_Label sets the flag and skips the Wraptor naming prompt. Any
                    // other result on a Wraptor printer still requires a job name.
                    if (unsupportedObjectDialogResult == UnsupportedObjectsDialog.Fix_Label)
                    {
                        IsFixUnsupportedObject = true;
                    } else if (PrintEngine.Printing.Common.IsWraptorPrinter(SelectedPrinter.DriverName) && !IsWraptorJobNamed())
                    {
                        return;
                    }

                    SendToDoPrint();
                });
            }
            finally
            {
                // Runs after the worker task finishes, whether it returned early or threw.
                // IsWraptorJobNamed may already have disposed the spinner.
                _printSpinner?.Dispose();
            }
        }

        /// <summary>
        /// Runs on the Task.Run worker and does the rendered print: it raises OnBeforePrint,
        /// records analytics, starts cloud tracking, calls DoPrint(true), then raises OnAfterPrint.
        /// </summary>
        private void SendToDoPrint()
        {
            if (this.OnBeforePrint != null)
            {
                var args = new System.ComponentModel.CancelEventArgs(false);
                // This is the only OnBeforePrint raised on this route, because the direct route
                // returned before reaching here.
                this.Dispatcher.Invoke(() => { this.OnBeforePrint(this, args); });
                if (args.Cancel)
                {
                    return;
                }
            }
            Task laborClientTask = null;
            string sourceLayoutId;
            string sourceLayoutLanguage;
            // Layout analytics are sent only when the header holds both the layout id and the
            // language. If either key is missing, nothing is tracked.
            if (LabelDesignFile.HeaderData.ContainsKey("SourceLayoutId") &&
                this.LabelDesignFile.HeaderData.ContainsKey("SourceLayoutLanguage"))
            {
                sourceLayoutId = LabelDesignFile.HeaderData["SourceLayoutId"];
                sourceLayoutLanguage = LabelDesignFile.HeaderData["SourceLayoutLanguage"];
                using (_analyticsService.StartSuperEvent("Layouts. Layout printed"))
                {
                    _analyticsService.TrackEvent("Layout printed with printer/part/qty",
                        $"Printer: {this.SelectedPrinter.DriverName}, Part: {LabelDesignFile.PartInfo.Name}, Label Qty: {this.PrintOptions.LabelCopies}", null);
                    _analyticsService.TrackEvent("Layout printed with id/language",
                        $"Layout ID: {sourceLayoutId}, Language(s): {sourceLayoutLanguage}", null);
                }
            }

            // Cloud print tracking starts only when a client, a non-blank user email and a
            // non-blank label id are all present. Otherwise the task stays null and the wait below
            // is skipped.
            if (LabelClient != null)
            {
                if (!string.IsNullOrWhiteSpace(User?.Email))
                {
                    if (!string.IsNullOrWhiteSpace(CloudMetaData?.LabelId))
                    {
                        laborClientTask = LabelClient.TrackPrintAsync(User.Email, CloudMetaData.LabelId);
                    }
                }
            }

            if (StorePrintJobOnPrinter)
            {
                using (_analyticsService.StartSuperEvent("Store on Printer"))
                {
                    // Same store-on-printer events as on the direct route, except the file type is
                    // PRN because this route renders the job.
                    _analyticsService.TrackEvent(
                        "Stored on Printer",
                        "ID: " + this.LabelDesignFile.LabelDesignFileId + ", Printer: " + SelectedPrinter.DriverName,
                        null);
                    _analyticsService.TrackEvent(
                        "Store on Printer file type",
                        "ID: " + this.LabelDesignFile.LabelDesignFileId + ", File Type: PRN",
                        null);
                }
            }

            // The cloud tracking call runs concurrently with DoPrint. Afterwards it gets at most 3
            // seconds; a timeout is ignored and a failure logged, and the print still completes.
            var printCancelled = DoPrint(true);
            try
            {
                // Wait(3000) returns false on timeout and the result is ignored. A faulted task
                // surfaces as an AggregateException and is logged.
                laborClientTask?.Wait(3000);
            }
            catch (AggregateException exception)
            {
                ProxyLogger.Instance.Error("Error in TrackPrintAsync()", exception);
            }
            // DoPrint's result means the print was cancelled, so OnAfterPrint fires only when it
            // returns false and a handler is attached.
            if (!printCancelled && this.OnAfterPrint != null)
            {
                var args = new System.EventArgs();
                this.Dispatcher.Invoke(() => { this.OnAfterPrint(this, args); });
            }
        }

        /// <summary>
        /// Closes the spinner so the naming dialog is not hidden behind it, then shows
        /// WraptorPrintDialog on the UI thread. If the dialog reports success, its text becomes
        /// PrintOptions.DocumentName and true is returned.
        /// </summary>
        private bool IsWraptorJobNamed()
        {
            string title = Properties.Resources.WraptorPrintPromptTitle;
            _printSpinner?.Dispose();
            // Spins until the spinner reports closed, so the dialog appears only after the spinner
            // window is gone.
            do { } while (!_printSpinner.IsClosed);
            var (success, writtenJobId) = Dispatcher.Invoke(() =>
            {
                var dlg = new WraptorPrintDialog();
                bool shown = this.GetUiService().Show(dlg, title);
                // The text is read inside the dispatcher call because the dialog's controls belong
                // to the UI thread.
                return (shown, dlg.wraptorPrintJobText.Text);
            });
            
            if (success) { PrintOptions.DocumentName = writtenJobId; }
            return success;
        }

        /// <summary>
        /// Creates the spinner owned by the main window and blocks until its window reports
        /// visible, so later dispose calls act on a spinner that is really shown.
        /// </summary>
        private void ShowPrintSpinner()
        {
            _printSpinner = new SplashScreenHelper(ApplicationBase.MainWindowHandleForSingleton);
            _printSpinner.Show(CreateSpinnerWindow,0, true);
            bool isVisible = false;
            while (!isVisible)
            {
                // Visibility is read through the splash screen's own dispatcher. A splash screen
                // that is not yet created counts as not visible, and the loop keeps polling.
                isVisible = _printSpinner.SplashScreen?.Dispatcher.Invoke(() => _printSpinner.SplashScreen.IsVisible)
                    ?? false;
            }

            _printSpinner.SetMainWindowHandle(ApplicationBase.MainWindowHandleForSingleton);
        }


        /// <summary>
        /// Factory passed to SplashScreenHelper.Show, which builds the spinner window with its
        /// progress and body text.
        /// </summary>
        private static Window CreateSpinnerWindow()
        {
            // The SplashScreenHelper requires Window object, but does not adhere to
            //   most BW window patterns (such as requiring ApplicationBase)
            Window splashScreenWindow = CenteredCircularProgressBarWithBodyText.Create(
                Properties.Resources.PrintControl_PrintSpinner_ProgressText,
                Properties.Resources.PrintControl_PrintSpinner_BodyText);
            // The main window handle is set as the native owner so the spinner stays tied to the
            // main window.
            new NativeWindowWrapper(splashScreenWindow).Owner = ApplicationBase.MainWindowHandleForSingleton;
            return splashScreenWindow;
        }

        /// <summary>
        /// Appends one copy of each region's label contents to the first list, in region order.
        /// Template regions are copied to the second list only when the file extension is exactly
        /// "BWT". Both lists must be empty on entry, because RestoreLabelContents matches entries
        /// to regions by index.
        /// </summary>
        private void CacheLabelContents(ref List<LabelContentCollection> regionLabelContentsCopies, ref List<LabelContentCollection> templateRegionLabelContentsCopies)
        {
            // Inefficiency in WriteLabelFile() - LabelContents occur multiple times, X copies times.

            // To Workaround this, create a set of copies (X copies) and set the LabelContents as empty 
            //   WriteLabelFile() 
            // then restore LabelContents once done.

            foreach (var r in LabelDesignFile.UDFDesign.Regions)
            {
                regionLabelContentsCopies.Add(new LabelContentCollection(r.LabelContents));
            }

            if (LabelDesignFile.FileExtension == "BWT")
            {
                foreach (var r in LabelDesignFile.UDFDesign.TemplateRegions)
                {
                    templateRegionLabelContentsCopies.Add(new LabelContentCollection(r.LabelContents));
                }
            }
        }

        /// <summary>
        /// Puts the cached contents back by position: each region is cleared and refilled from the
        /// copy with the same index. The region count and order must not change between caching and
        /// restoring.
        /// </summary>
        private void RestoreLabelContents(List<LabelContentCollection> regionLabelContentsCopies, List<LabelContentCollection> templateRegionLabelContentsCopies)
        {
            for (int i = 0; i < regionLabelContentsCopies.Count; i++)
            {
                LabelDesignFile.UDFDesign.Regions[i].LabelContents.Clear();
                foreach (var lc in regionLabelContentsCopies[i])
                {
                    LabelDesignFile.UDFDesign.Regions[i].LabelContents.Add(lc);
                }
            }
            for (int j = 0; j < templateRegionLabelContentsCopies.Count; j++)
            {
                LabelDesignFile.UDFDesign.TemplateRegions[j].LabelContents.Clear();
                foreach (var lc in templateRegionLabelContentsCopies[j])
                {
                    LabelDesignFile.UDFDesign.TemplateRegions[j].LabelContents.Add(lc);
                }
            }
        }

        private void ProcessEntitiesForExportToPrinter(string fileName)
        {
            try
            {
                // A DPI of zero is treated as 300 before any entity is processed.
                var printerDPI = LabelDesignFile.PrinterDPI;
                if (printerDPI == 0) { printerDPI = 300; }

                foreach (var region in LabelDesignFile.UDFDesign.Regions)
                {
                    ProcessEntitiesForExport(region, printerDPI);
                }
                // Template regions are processed here only when IsTemplate is true, which is a
                // different test from the "BWT" extension used when caching.
                if (LabelDesignFile.IsTemplate)
                {
                    foreach (var region in LabelDesignFile.UDFDesign.TemplateRegions)
                    {
                        ProcessEntitiesForExport(region, printerDPI);
                    }
                }
            }
            catch (Exception exception)
            {
                // Failures are logged with the printer and file name and then swallowed, so the
                // caller carries on with whatever entities were already processed.
                ProxyLogger.Instance.Error("Error while processing entities to store label onto printer, printer name: " + SelectedPrinter.PrinterName + ", file name: " + fileName, exception);
            }
        }
    }
}
