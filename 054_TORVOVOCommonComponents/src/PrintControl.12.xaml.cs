using ME.MonitoringEngineShared.Commands;
using ME.MonitoringEngineShared.Failures;
using ME.MonitoringEngineShared.Monitoring;
using TORVOVO.Applications.Discovery.Service;
using TORVOVO.Applications.Failures.Models;
using TORVOVO.Application.Settings;
using TORVOVO.Common.Attributes;
using TORVOVO.Common.Authentication;
using TORVOVO.Common.Components.Helpers;
using TORVOVO.Common.Components.ViewModels;
using TORVOVO.Common.Configuration;
using TORVOVO.Common.Enums;
using TORVOVO.Common.Localization;
using TORVOVO.Common.Models;
using TORVOVO.Common.Models.BestPrintSettings;
using TORVOVO.Common.Models.Hardware;
using TORVOVO.Common.Models.LabelApplicator;
using TORVOVO.Common.Models.Printers;
using TORVOVO.Common.Models.PrintQueue;
using TORVOVO.Common.Navigation;
using TORVOVO.Common.Options;
using TORVOVO.Common.Services.Messaging;
using TORVOVO.Common.StaticHelpers;
using TORVOVO.Common.Utilities;
using TORVOVO.Common.Wrapers;
using TORVOVO.Contracts.Browser;
using TORVOVO.Contracts.Discovery;
using TORVOVO.Contracts.EventAggregator;
using TORVOVO.Contracts.Hardware;
using TORVOVO.Contracts.Printer;
using TORVOVO.Contracts.Printing;
using TORVOVO.Contracts.Services;
using TORVOVO.Contracts.State;
using TORVOVO.Contracts.Util;
using TORVOVO.Enterprise.Contracts.IntegratedApplications.CommandServices.Messages;
using TORVOVO.Enterprise.Contracts.IntegratedApplications.LabelQueueService;
using TORVOVO.License.Contracts.PrintQueueService;
using TORVOVO.Licensing.PrinterFeatureManagement.LicenseValidation.Model;
using TORVOVO.Presentation;
using TORVOVO.Telemetry.Service.CommandQueueService.CommandPolicyService.LabelPreviewCommand.Contracts.Models;
using PrintEngine.Builders;
using PrintEngine.Common;
using PrintEngine.Common.Framework;
using PrintEngine.LabelPartsDB;
using PrintEngine.Printing;
using PrintEngine.Printing.Models;
using PrintEngine.PrinterServices;
using PrintEngine.PrinterSpecificInfo;
using PrintEngine.PrinterSpecificInfo.Models;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using Prism.Events;
using Prism.Ioc;
using System;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Threading.Tasks;
using PrintEngine.LabelProperties.Riglets;
using TORVOVO.Shell.Printers.Forms.Viewmodels;
using TORVOVO.Licensing.PieceCountProductLicensing.Model.Products;
using PrintEngine.PrinterSpecificInfo.Models.InkSubstitution;
using TORVOVO.Applications.Sdk.Service.Messages.Data;
using TORVOVO.Shell.Printers.Models;
using PrintEngine.Render.Models;
using System.Runtime.CompilerServices;
using BuildUDF.Interfaces;
using PrintEngine.Common.Models;
using PrintEngine.UDF.DataAdapters;
using PrintEngine.LabelProperties.CustomProperties;
using PrintEngine.Render.Models.Settings;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for PrintControl.xaml
    /// </summary>
    public partial class PrintControl : VELMENIXUserControl, INotifyPropertyChanged, IDataErrorInfo
    {

        internal delegate void PiclConnectionStatusChanged(ConnectionStatus connectionStatus);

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
            // The options are captured once so the print and any print-to-file error report use
            // the same settings even if the user changes them while printing.
            var currentPrintOptions = UserPrintOptions;

            Action performDirectPrintingAction = null;
            // Declared first and assigned after so the lambda can be handed to the notification
            // helper as a plain Action; being async void, its exceptions surface only through the
            // catch blocks below.
            performDirectPrintingAction = async () =>
            {
                try
                {
                    using (var waitStateManager = WaitStateManager.StartWaitState())
                    {
                        // The returned task is not awaited; completion is detected by polling
                        // IsPrinting instead.
                        _printProcessor.PrintAsync(currentPrintOptions, PrintRegion);

                        // Polls every 100 ms; the wait state stays up until the processor reports
                        // it is no longer printing.
                        while (_printProcessor.IsPrinting)
                        {
                            await Task.Delay(100);
                        }
                    }

                    // Reached only on success; write failures leave the popup as it is, while
                    // other failures close it on the dispatcher.
                    DirectPrintDialogPopup.IsOpen = false;

                    if (OnAfterPrint != null)
                    {
                        var args = new EventArgs();
                        // Subscribers are invoked on the UI thread because the continuation after
                        // Task.Delay may run elsewhere.
                        Dispatcher.Invoke(() => OnAfterPrint(this, args));
                    }
                }
                catch (WriteToPrinterFailedException e)
                {
                    Dispatcher.Invoke(() => _messageService.ShowError(null, Properties.Resources.PrintPage_GenericFailedToPrintMessage));
                    _logger.Error(Properties.Resources.PrintPage_GenericFailedToPrintMessage, e);
                }
                catch (Exception e)
                {
                    // Print-to-file failures become a routed PrintToFileErrorEvent carrying the
                    // exception and file name; any other failure is rethrown wrapped, from inside
                    // the dispatcher call.
                    Dispatcher.Invoke(() =>
                    {
                        DirectPrintDialogPopup.IsOpen = false;
                        if (currentPrintOptions.PrintToFile)
                        {
                            var printToFileErrorEvent = new PrintToFileErrorEventArgs(PrintToFileErrorEvent);
                            printToFileErrorEvent.Exception = e;
                            printToFileErrorEvent.FileName = currentPrintOptions.PrintFileName;
                            RaiseEvent(printToFileErrorEvent);
                        }
                        else
                        {
                            // If this happens, we have to log this for visibility.
                            throw new Exception("Unforseen error in direct printing", e);
                        }
                    });
                }
            };
            // The spinner is disposed and the popup opened on the UI thread before the helper
            // starts the print action.
            Dispatcher.Invoke(() =>
            {
                _printSpinner?.Dispose();
                DirectPrintDialogPopup.IsOpen = true;
                directPrintNotificationHelper.Start(performDirectPrintingAction);
            });
        }
    }
}
