/*
 * Runs three printer maintenance tasks through the print engine service: printhead alignment, ink
 * nozzle cleaning and test label printing. Before each task it sends an analytics event that
 * carries the printer ID. WaitingMessage is set to the task's text before the engine call, so a
 * waiting view can show what is running. The clean-cartridges flag follows the selected printer
 * and is refreshed on printer selection and on records updates marked as maintenance. Only the
 * test print creates a CancellationTokenSource, which Cancel triggers and which is disposed and
 * cleared when the print ends.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TELRALOR.Common.Extensions;
using TELRALOR.Common.Interfaces.Services;
using TELRALOR.Common.Interfaces.UI;
using TELRALOR.Common.Objects.Enums;
using TELRALOR.Common.Objects.Events;
using TELRALOR.Common.Services;
using TORVOVO.Core.Application;
using Prism.Events;
using Prism.Mvvm;

namespace TELRALOR.Common.UI.ViewModels.MainTabs
{
    public class MaintenanceViewModel : BindableBase, IMaintenance, IWaiting, ICancel
    {
        public IEventAggregator EventAggregator { get; set; }

        private IPrintEngineService PrintEngineService { get; set; }
        private IAnalyticsService AnalyticsService { get; set; }
        /// <summary>
        /// Set only while a test print runs, and Cancel reads it.
        /// </summary>
        private CancellationTokenSource TokenSource { get; set; }

        private string _waitingMessage;
        public string WaitingMessage
        {
            get { return _waitingMessage; }
            set { SetProperty(ref _waitingMessage, value); }
        }

        private string _messageBoxHeader;
        public string MessageBoxHeader
        {
            get { return _messageBoxHeader; }
            set { SetProperty(ref _messageBoxHeader, value); }
        }

        private string _messageBoxMessage;
        public string MessageBoxMessage
        {
            get { return _messageBoxMessage; }
            set { SetProperty(ref _messageBoxMessage, value); }
        }

        private bool _isCleanCartridgesDisabled;

        public bool IsCleanCartridgesDisabled
        {
            get => _isCleanCartridgesDisabled;
            set => SetProperty(ref _isCleanCartridgesDisabled, value);
        }

        /// <summary>
        /// Designer defaults: sample texts, with the clean button disabled.
        /// </summary>
        public MaintenanceViewModel()
        {
            WaitingMessage = TranslationService.Instance["MaintenanceTabCleaningInkCartridge"];
            MessageBoxHeader = TranslationService.Instance["MaintenanceTabInvalidLabelHeader"];
            MessageBoxMessage = TranslationService.Instance["MaintenanceTabInvalidLabelMessage"];
            IsCleanCartridgesDisabled = true;
        }

        public MaintenanceViewModel(
            IEventAggregator eventAggregator,
            IPrintEngineService printEngineService,
            IAnalyticsService analyticsService)
        {
            EventAggregator = eventAggregator;
            PrintEngineService = printEngineService;
            AnalyticsService = analyticsService;

            EventAggregator.GetEvent<PrinterSelectedEvent>().Subscribe(EnableCleanCartridges);
            // The filter lets through only records updates whose MaintenanceGroup flag is set.
            EventAggregator.GetEvent<RecordsAvailableEvent>().Subscribe((_) => EnableCleanCartridges(), (args) => args.MaintenanceGroup);
        }

        /// <summary>
        /// Tracking runs first, so an unsupported task value still sends an event with an empty
        /// label before NotSupportedException is thrown.
        /// </summary>
        public async Task PerformMaintenanceAsync(MaintenanceTasks task)
        {
            TrackAnalytics(task);

            await (task switch
            {
                MaintenanceTasks.AlignPrinthead => AlignPrintheadAsync(),
                MaintenanceTasks.CleanInkNozzles => CleanInkNozzlesAsync(),
                MaintenanceTasks.PrintTestLabel => PrintTestLabelAsync(),
                _ => throw new NotSupportedException(),
            });
        }

        /// <summary>
        /// Sets the invalid-label header and message before validating, so the dialog texts are in
        /// place whatever the result is. Task.Run unwraps the inner task, so the returned value is
        /// the engine's validation result.
        /// </summary>
        public async Task<bool> ValidateAsync()
        {
            return await Task.Run(() =>
            {
                MessageBoxHeader = TranslationService.Instance["MaintenanceTabInvalidLabelHeader"];
                MessageBoxMessage = TranslationService.Instance["MaintenanceTabInvalidLabelMessage"];

                return PrintEngineService.ValidateForMaintenanceAsync();
            });
        }

        public void Cancel()
        {
            // Does nothing when no test print is running.
            TokenSource?.Cancel();
        }

        /// <summary>
        /// Gives each task an analytics label, and unknown tasks get an empty string.
        /// </summary>
        private void TrackAnalytics(MaintenanceTasks task)
        {
            var maintenanceTask = task switch
            {
                MaintenanceTasks.AlignPrinthead => "Align Cartridge",
                MaintenanceTasks.CleanInkNozzles => "Clean Cartridge",
                MaintenanceTasks.PrintTestLabel => "Print Test Label",
                _ => string.Empty
            };

            // A missing printer or a blank printer ID is reported as "Unknown".
            var id = string.IsNullOrWhiteSpace(PrintEngineService.SelectedPrinterInfo?.PrinterID)
                ? "Unknown"
                : PrintEngineService.SelectedPrinterInfo?.PrinterID;
            
            var serializedId = new Dictionary<string, string>
            {
                {"Serial_Number", id}
            };

            AnalyticsService?.TrackEvent("Maint_Action", maintenanceTask, serializedId);
        }

        /// <summary>
        /// With no selected printer, the clean button stays disabled.
        /// </summary>
        private void EnableCleanCartridges() => IsCleanCartridgesDisabled = PrintEngineService.SelectedPrinterInfo?.IsCleanPrintheadsDisabled ?? true;

        private async Task AlignPrintheadAsync()
        {
            WaitingMessage = TranslationService.Instance["MaintenanceTabAligningInkCartridge"];
            await PrintEngineService.AlignPrintheadAsync();
        }

        private async Task CleanInkNozzlesAsync()
        {
            try
            {
                await Task.Run(async () =>
                {
                    WaitingMessage = TranslationService.Instance["MaintenanceTabCleaningInkCartridge"];
                    await PrintEngineService.CleanPrintheadAsync();
                });
            }
            finally
            {
                // The finally block clears TokenSource whether cleaning finishes or throws.
                TokenSource?.Dispose();
                TokenSource = null;
            }
        }

        private async Task PrintTestLabelAsync()
        {
            try
            {
                // Created before Task.Run, so Cancel can stop the work before it starts and,
                // through the token passed to the engine, while it prints.
                TokenSource = new CancellationTokenSource();
                await Task.Run(async () =>
                {
                    WaitingMessage = TranslationService.Instance["MaintenanceTabPrinting"];

                    await PrintEngineService.PrintTestLabelAsync(TokenSource.Token);
                }, TokenSource.Token);
            }
            finally
            {
                // Disposed and cleared in every outcome, so a later Cancel does nothing.
                TokenSource?.Dispose();
                TokenSource = null;
            }
        }
    }
}
