/*
 * Runs a direct print job: it copies the current print options, opens the direct-print popup on
 * the UI thread and passes a print action to a notification helper's Start. The action starts the
 * print processor, polls IsPrinting every 100 ms inside a wait state, then closes the popup and
 * raises OnAfterPrint. A failure becomes either a routed print-to-file error event or a logged
 * error with a message box.
 */
using ME.MonitoringEngineShared.Commands;
using TORVOVO.Common.Components.Helpers;
using TORVOVO.Presentation;
using PrintEngine.Common;
using PrintEngine.Common.Framework;
using PrintEngine.LabelPartsDB;
using PrintEngine.Printing;
using PrintEngine.PrinterServices;
using PrintEngine.PrinterSpecificInfo;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using Prism.Events;
using System;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using PrintEngine.UDF.DataAdapters;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for PrintControl.xaml
    /// </summary>
    public partial class PrintControl : VELMENIXUserControl, INotifyPropertyChanged, IDataErrorInfo
    {

        internal delegate void PiclConnectionStatusChanged(ConnectionStatus connectionStatus);

        /// <summary>
        /// Auto leaves the choice to the selected label part's output orientation, as
        /// PrintControlLandscapeVisibilityConverter does.
        /// </summary>
        public enum PrintControlOrientation
        {
            Auto,
            Landscape,
            Portrait
        }
        internal delegate void PiclRecordsAvailable(DeviceRecord[] deviceRecords);

        public enum SideToPrintCombination
        {
            Side1Standard,
            Side2Standard,
            Side2Reverse,
            BothSidesStandard,
            BothSidesReverse,
        }

        // This method sends to Direct Printer
        private async Task PerformDirectPrinting(CancellationToken cancellationToken = default)
        {
            // Taken once so the action and its error handling see the same options even if
            // PrintOptions is reassigned during the job.
            var currentPrintOptions = PrintOptions;

            Action performDirectPrintingAction = null;
            // The async lambda stored in an Action runs as async void, so exceptions cannot reach
            // a caller and are caught inside instead.
            performDirectPrintingAction = async () =>
            {
                try
                {
                    using (var waitStateManager = WaitStateManager.StartWaitState())
                    {
                        // Completion is detected by polling IsPrinting below rather than by
                        // awaiting this call.
                        _printProcessor.PrintAsync(currentPrintOptions, PrintRegion);

                        while (_printProcessor.IsPrinting)
                        {
                            await Task.Delay(100);
                        }
                    }

                    DirectPrintDialogPopup.IsOpen = false;

                    // Raised on the UI thread with a new EventArgs, and only when a handler is
                    // attached.
                    if (OnAfterPrint != null)
                    {
                        var args = new EventArgs();
                        Dispatcher.Invoke(() => OnAfterPrint(this, args));
                    }
                }
                catch (WriteToPrinterFailedException e)
                {
                    // Printer write failures show the generic failure message on the UI thread and
                    // log the exception under that same text.
                    Dispatcher.Invoke(() => _messageService.ShowError(null, Properties.Resources.PrintPage_GenericFailedToPrintMessage));
                    _logger.Error(Properties.Resources.PrintPage_GenericFailedToPrintMessage, e);
                }
                catch (Exception e)
                {
                    // Print-to-file failures become a routed PrintToFileErrorEvent carrying the
                    // exception and file name; any other failure is logged and reported, from inside
                    // the dispatcher call.
                    Dispatcher.Invoke(() =>
                    {
                        DirectPrintDialogPopup.IsOpen = false;
                        if (currentPrintOptions.PrintToFile)
                        {
                            // Built with this control's PrintToFileErrorEvent identifier and
                            // raised from it, so handlers for that routed event learn which file
                            // failed.
                            var printToFileErrorEvent = new PrintToFileErrorEventArgs(PrintToFileErrorEvent);
                            printToFileErrorEvent.Exception = e;
                            printToFileErrorEvent.FileName = currentPrintOptions.PrintFileName;
                            RaiseEvent(printToFileErrorEvent);
                        }
                        else
                        {
                            // If this happens, we have to log this for visibility.
                            _logger.Error("Unforseen error in direct printing", e);
                            _messageService.ShowError(null, Properties.Resources.PrintPage_GenericFailedToPrintMessage);
                        }
                    });
                }
            };
            // The returned task completes once this dispatcher call returns, not when printing
            // finishes.
            Dispatcher.Invoke(() =>
            {
                _printSpinner?.Dispose();
                DirectPrintDialogPopup.IsOpen = true;
                directPrintNotificationHelper.Start(performDirectPrintingAction);
            });
        }
    }
}
