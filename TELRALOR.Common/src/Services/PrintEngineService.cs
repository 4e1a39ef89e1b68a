/*
 * Keeps the application's list of printers and the selected printer in step with what the printer
 * services wrapper reports, and sends commands to the selected printer. A background loop started
 * by the constructor polls the wrapper every ten seconds, removes printers missing from the scan,
 * and pushes new ones through a dataflow pipeline whose callback appends them to Printers and
 * selects the first one. Bidi updates, disconnects and USB unplug notifications arrive as Prism
 * events and update the matching PrinterInfo in place, publishing job-complete, maintenance and
 * records events. Printers and SelectedPrinterInfo are shared by that loop and the event handlers,
 * and most command methods dereference SelectedPrinterInfo without a null check, so a printer must
 * be selected before they are called.
 */
using TELRALOR.Common.Extensions;
using TELRALOR.Common.Interfaces.Data;
using TELRALOR.Common.Interfaces.PrinterCommunications;
using TELRALOR.Common.Interfaces.Services;
using TELRALOR.Common.Objects.Calculator;
using TELRALOR.Common.Objects.Enums;
using TELRALOR.Common.Objects.Events;
using TELRALOR.Common.Objects.Events.Args;
using TELRALOR.Common.Objects.PiclClients;
using TELRALOR.Common.Objects.Printer;
using TELRALOR.Common.Objects.ServiceHelpers;
using TELRALOR.Common.Objects.Utilities;
using TORVOVO.Core.Application;
using TORVOVO.Presentation;
using PrintEngine.PrinterServices;
using PrintEngine.PrinterServices.PICL;
using PrintEngine.PrinterServices.PICL.PiclPrinter;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace TELRALOR.Common.Services
{
    public class PrintEngineService : IPrintEngineService
    {
        /// <summary>
        /// Pause between discovery passes; a pass that throws skips it, because the delay sits
        /// inside the try block.
        /// </summary>
        private static readonly TimeSpan DISCOVER_PRINTERS_SLEEP = TimeSpan.FromSeconds(10);

        public PrinterInfo SelectedPrinterInfo { get; set; }
        /// <summary>
        /// Known printers in discovery order; the first entry is what SetSelectedPrinterToDefault
        /// falls back to. It is changed by the discovery loop, by the pipeline's AddNewPrinter
        /// callback and by the event handlers.
        /// </summary>
        public List<PrinterInfo> Printers { get; set; } = new List<PrinterInfo>();

        private IPrinterServicesWrapper ServicesWrapper { get; set; }
        private IEventAggregator EventAggregator { get; set; }
        private ISettingsRepo SettingsRepo { get; set; }
        private IAnalyticsService AnalyticsService { get; set; }
        /// <summary>
        /// Created on the discovery task rather than in the constructor, so it stays null until
        /// that task has started running.
        /// </summary>
        private AddNewPrinterPipeline AddNewPrinterPipeline { get; set; }
        public PrintEngineService(ISettingsRepo settingsRepo, IEventAggregator eventAggregator, IPrinterServicesWrapper printerServicesWrapper, IAnalyticsService analyticsService)
        {
            AnalyticsService = analyticsService;
            SettingsRepo = settingsRepo;
            EventAggregator = eventAggregator;
            ServicesWrapper = printerServicesWrapper;
            // Each handler looks the printer up in Printers by name or equality and does nothing
            // when it is not found, so events for printers not yet discovered are ignored.
            EventAggregator.GetEvent<BidiUpdatedEvent>().Subscribe(UpdateBidi);
            EventAggregator.GetEvent<PrinterDisconnectEvent>().Subscribe(HandleDisconnectedPrinter);
            EventAggregator.GetEvent<UsbPrinterUnpluggedEvent>().Subscribe(RemoveUnpluggedUsbPrinter);
            // The loop inside never ends, so the constructor returns while discovery keeps running
            // on a thread pool task.
            DiscoverPrintersAsync(); // Fire and Forget, intentionally
        }

        /// <summary>
        /// Each pass refreshes the wrapper's installed printers, builds a DiscoveredPrinter per
        /// entry, reports when nothing usable is connected, reconciles with Printers, and queues
        /// the remaining new printers into the add pipeline. Exceptions from a pass are logged and
        /// the loop goes on to the next pass.
        /// </summary>
        private async Task DiscoverPrintersAsync()
        {
            await Task.Run(async () =>
            {
                this.GetLogger().Info("Discover Printers thread started.");
                AddNewPrinterPipeline = new AddNewPrinterPipeline(AddNewPrinter, ServicesWrapper, EventAggregator);
                // Started once for the life of the loop; each pass then calls
                // CheckInstalledPrinters to refresh PrinterList.
                ServicesWrapper.StartGettingPrinterEnumerationHints();
                while (true)
                {
                    try
                    {
                        ServicesWrapper.CheckInstalledPrinters();
                        // Every discovered printer gets the same DriverPrinterName: the name of
                        // the first non-direct printer in the list, or an empty string when all
                        // entries are direct printers or the list is empty.
                        string driverPrinterName = ServicesWrapper.PrinterList.FirstOrDefault(foundPrinter => !foundPrinter.IsDirectPrinter)?.PrinterName ?? string.Empty;
                        // Deferred query: each enumeration (Any, All, RemovePrinters, the
                        // GroupJoin and the foreach) builds new DiscoveredPrinter and PrinterInfo
                        // objects, so matching against Printers relies on PrinterInfo equality,
                        // not object identity. Only non-direct printers are flagged for analytics
                        // tracking.
                        var foundPrinters = ServicesWrapper.PrinterList.Select(foundPrinter => new DiscoveredPrinter()
                        {
                            Model = foundPrinter,
                            Info = new PrinterInfo()
                            {
                                PrinterName = foundPrinter.PrinterName,
                                DriverPrinterName = driverPrinterName,
                                ShouldTrackAnalytics = !foundPrinter.IsDirectPrinter
                            }
                        });

                        // An empty scan, or one where every printer is offline, publishes
                        // PrintersNotConnectedEvent, but the pass still continues, so offline
                        // printers are reconciled and queued like any others.
                        if (!foundPrinters.Any() || foundPrinters.All(x => x.Model.Status.Equals(PrinterStatus.Offline)))
                        {
                            this.GetLogger().Info("No printers found.");
                            EventAggregator.GetEvent<PrintersNotConnectedEvent>().Publish();
                        }

                        // With no known printers there is nothing to remove or match, so every
                        // found printer goes straight to the pipeline.
                        if (Printers.Count > 0)
                        {
                            foundPrinters = UpdateExistingPrinters(foundPrinters);
                        }

                        foreach (DiscoveredPrinter discoveredPrinter in foundPrinters)
                        {
                            // Awaiting SendAsync waits until the block accepts or declines each
                            // printer before the next is offered.
                            await AddNewPrinterPipeline.AddNewPrinterBlock.SendAsync(discoveredPrinter).ConfigureAwait(false);
                        }
                        await Task.Delay(DISCOVER_PRINTERS_SLEEP).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        this.GetLogger().Error("Error in Discover Printers thread.", ex);
                    }
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Callback handed to the pipeline for each printer it lets through; it appends the
        /// printer, makes it the selection when nothing is selected yet, announces its model
        /// button, and returns its name to the pipeline.
        /// </summary>
        private string AddNewPrinter(PrinterInfo info)
        {
            Printers.Add(info);
            // Only a printer added while nothing is selected becomes selected; later ones leave
            // the current selection alone.
            if (SelectedPrinterInfo == null)
            {
                SelectedPrinterInfo = info;
                SelectedPrinterInfo.ModelButton.IsSelected = true;
                EventAggregator.GetEvent<PrinterSelectedEvent>().Publish();
            }

            EventAggregator.GetEvent<PrinterDiscoveredEvent>().Publish(info.ModelButton);
            return info.PrinterName;
        }

        /// <summary>
        /// Reconciles a scan with Printers in three steps: drops printers missing from the scan,
        /// re-creates PICL clients for known printers that are not connected, and returns only
        /// found printers with no equal entry in Printers.
        /// </summary>
        private IEnumerable<DiscoveredPrinter> UpdateExistingPrinters(IEnumerable<DiscoveredPrinter> foundPrinters)
        {
            RemovePrinters(foundPrinters);

            // Runs on every pass, so a printer that stays disconnected has SetupPiclClients called
            // again every ten seconds.
            foreach (PrinterInfo printer in Printers.Where(p => p.IsConnected == false))
            {
                printer.SetupPiclClients(EventAggregator);
            }

            // GroupJoin filtered to empty groups acts as an anti-join using PrinterInfo's default
            // equality. Example: found A, B, C against Printers A, C yields only B.
            foundPrinters = foundPrinters.GroupJoin(
                Printers, foundPrinter => foundPrinter.Info, existingPrinter => existingPrinter, (foundPrinter, existingPrinter) => (foundPrinter, existingPrinter))
                .Where(groupJoin => !groupJoin.Item2.Any())
                .Select(groupJoin => groupJoin.Item1);

            return foundPrinters;
        }

        /// <summary>
        /// Removes every printer in Printers with no equal entry in the scan and re-selects a
        /// default at most once, after all removals. Errors are logged and swallowed, so the
        /// discovery pass goes on.
        /// </summary>
        private void RemovePrinters(IEnumerable<DiscoveredPrinter> foundPrinters)
        {
            try
            {
                bool reselectDefaultPrinter = false;
                // ToArray snapshots the lazy Except before RemovePrinter changes Printers;
                // enumerating the list while removing from it would throw
                // InvalidOperationException.
                foreach (PrinterInfo printer in Printers.Except(foundPrinters.Select(p => p.Info)).ToArray())
                {
                    // The compound OR keeps the flag true once any removed printer was the
                    // selected one.
                    reselectDefaultPrinter |= RemovePrinter(printer);
                }

                if (reselectDefaultPrinter)
                {
                    SetSelectedPrinterToDefault();
                }

            }
            catch (Exception ex)
            {
                this.GetLogger().Error("Error removing old printers from collection.", ex);
            }
        }

        /// <summary>
        /// Falls back to the first printer in Printers, or to null when the list is empty;
        /// PrinterSelectedEvent is published either way, and "None" stands for a missing printer in
        /// the log line.
        /// </summary>
        private void SetSelectedPrinterToDefault()
        {
            string printerId = SelectedPrinterInfo?.PrinterName ?? "None";

            SelectedPrinterInfo = Printers.FirstOrDefault();
            string printerName = SelectedPrinterInfo?.PrinterName ?? "None";
            if (SelectedPrinterInfo != null)
            {
                SelectedPrinterInfo.ModelButton.IsSelected = true;
            }

            EventAggregator.GetEvent<PrinterSelectedEvent>().Publish();
            this.GetLogger().Info("Changed Selected Printer from " + printerId + " to " + printerName + ".");
        }

        /// <summary>
        /// Removes the printer from Printers and its PrinterListID from the pipeline's
        /// UniquePrintersInPipeline, clears the selection if it was selected, releases its PICL
        /// clients, and publishes PrinterRemovedEvent. Returns true only when the selection was
        /// cleared, leaving the caller to pick a new one.
        /// </summary>
        private bool RemovePrinter(PrinterInfo printer)
        {
            bool selectedPrinterWasRemoved = false;
            Printers.Remove(printer);
            AddNewPrinterPipeline.UniquePrintersInPipeline.Remove(printer.PrinterListID);
            if (SelectedPrinterInfo == printer)
            {
                SelectedPrinterInfo = null;
                selectedPrinterWasRemoved = true;
            }

            // The properties client is unsubscribed before it is disposed; any of the three
            // clients may be null, hence the null-conditional calls.
            printer.PropertiesPiclClient?.Unsubscribe();
            printer.PropertiesPiclClient?.Dispose();
            printer.HealthCheckPiclClient?.Dispose();
            printer.UploadPiclClient?.Dispose();

            EventAggregator.GetEvent<PrinterRemovedEvent>().Publish(printer.ModelButton);
            return selectedPrinterWasRemoved;
        }

        /// <summary>
        /// A name not found in Printers keeps the current selection, yet the event, the log line
        /// and the analytics event are still produced.
        /// </summary>
        public void UpdateSelectedPrinter(string printerName)
        {
            string selectedPrinterId = SelectedPrinterInfo?.PrinterName ?? "None";
            SelectedPrinterInfo = Printers.FirstOrDefault(p => p.PrinterName == printerName) ?? SelectedPrinterInfo;
            string newSelectedPrinterId = SelectedPrinterInfo?.PrinterName ?? "None";
            if (SelectedPrinterInfo != null)
            {
                SelectedPrinterInfo.ModelButton.IsSelected = true;
            }

            EventAggregator.GetEvent<PrinterSelectedEvent>().Publish();
            this.GetLogger().Info("Changed Selected Printer from " + selectedPrinterId + " to " + newSelectedPrinterId + ".");

            // Analytics gets the PrinterID, or the printer name when the ID is blank, or "None"
            // when nothing is selected.
            string printer = string.IsNullOrWhiteSpace(SelectedPrinterInfo?.PrinterID) ? newSelectedPrinterId : SelectedPrinterInfo.PrinterID;
            AnalyticsService?.TrackEvent("Printer_Selected", printer, null);
        }

        /// <summary>
        /// Builds calculator inputs for a finished job from the printer's bidi info on a thread
        /// pool task, converting to metric when the saved units are not imperial. When the printer
        /// has no bidi info, the thrown exception is caught and logged and null is returned.
        /// </summary>
        public async Task<PrintCalculatorInputs> RetrieveCalculatorInputsAsync(PrintJobCompleteEventArgs args)
        {
            return await Task.Run(() =>
            {
                try
                {
                    ISyranexPrintUtilityBidiInfo printerInfo = args.Printer?.BidiInfo;
                    if (printerInfo != null)
                    {
                        Units units = SettingsRepo.SavedSettings.SelectedUnits.ToUnits();
                        bool imperial = units == Units.Imperial;
                        double totalInches, totalUnits, unitsDropped, unitsRemaining;
                        string labelDimension, labelType;

                        // Continuous supply: lengths are divided by 12 to get feet. Example:
                        // TotalLabelSupply 1200 gives 100 feet; with SubstrateRemaining 600,
                        // unitsDropped is 120 and unitsRemaining is (600 - 120) / 12 = 40 feet.
                        if (printerInfo.IsSubstrateContinuous)
                        {
                            double totalFeet = printerInfo.TotalLabelSupply / 12.0;
                            totalUnits = imperial ? totalFeet : totalFeet.FeetToMetersRounded();
                            string unitsStr = imperial ? TranslationService.Instance["PrintCalculatorTabFeetUpper"] : TranslationService.Instance["PrintCalculatorTabMetersUpper"];
                            labelDimension = $"{totalUnits} {unitsStr} " + TranslationService.Instance["PrintCalculatorTabHeight"];

                            // In both branches a tenth of the total supply is subtracted from what
                            // remains before it is reported.
                            unitsDropped = printerInfo.TotalLabelSupply * 0.1;

                            double unitsUsed = (printerInfo.SubstrateRemaining - unitsDropped) / 12.0;
                            unitsRemaining = imperial ? unitsUsed : unitsUsed.FeetToMetersRounded();

                            // For continuous supply LabelSupplyUsed is the previous job's
                            // substrate length; for individual labels it is the job's page count.
                            totalInches = imperial ? printerInfo.PreviousJobUseCounts.SubstrateInInches : printerInfo.PreviousJobUseCounts.SubstrateInInches.InchesToMillimetersRounded();
                        }
                        else
                        {
                            // Individual labels: totals are label counts and Height is divided by
                            // 1000 for inches. Example: Height 2500 gives 2.5 inches;
                            // TotalLabelSupply 500 drops Math.Round(50) = 50 labels, so
                            // SubstrateRemaining 300 reports 250.
                            totalUnits = printerInfo.TotalLabelSupply;
                            double totalInchesRounded = printerInfo.Height / 1000.0;
                            labelDimension = imperial ?
                                $"{totalInchesRounded:0.###} " + TranslationService.Instance["PrintCalculatorTabInches"] + " " + TranslationService.Instance["PrintCalculatorTabHeight"] :
                                $"{totalInchesRounded.InchesToMillimetersRounded()} " + TranslationService.Instance["PrintCalculatorTabMilliMetersUpper"] + " " + TranslationService.Instance["PrintCalculatorTabHeight"];

                            unitsDropped = Math.Round(totalUnits * 0.1, 0);
                            unitsRemaining = printerInfo.SubstrateRemaining - unitsDropped;

                            totalInches = args.Job.PageCount;
                        }

                        // Width and height strings are joined as width X height; imperial keeps up
                        // to three decimals, metric goes through InchesToMillimetersRounded.
                        labelType = imperial ? $"{printerInfo.SubstratePrintableWidth:0.###} " + TranslationService.Instance["PrintCalculatorTabInches"] + " " + TranslationService.Instance["PrintCalculatorTabWidth"] :
                               $"{printerInfo.SubstratePrintableWidth.InchesToMillimetersRounded()} " + TranslationService.Instance["PrintCalculatorTabMilliMetersUpper"] + " " + TranslationService.Instance["PrintCalculatorTabWidth"];

                        PrintCalculatorInputs result = new PrintCalculatorInputs()
                        {
                            JobName = args.Job.Name,
                            JobTime = args.Job.Time,
                            TotalLabels = args.Job.PageCount,
                            Mode = printerInfo.PrintMode,
                            LabelSupplyId = printerInfo.SubstratePartNumber,
                            LabelSupplyUsed = totalInches,
                            LabelSupplyTotalSize = totalUnits,
                            LabelSupplyRemaining = unitsRemaining,
                            LabelDimensions = labelType + " X " + labelDimension,
                            IsLabelSupplyContinuous = printerInfo.IsSubstrateContinuous,
                            KCartridgeId = printerInfo.KPartNumber,
                            KDrops = printerInfo.PreviousJobUseCounts.Mono,
                            KRemainingInPercent = printerInfo.InkRemainingPercentMonoPropertyKey.ToPercentOrZero(),
                            CmyCartridgeId = printerInfo.CmyPartNumber,
                            CDrops = printerInfo.PreviousJobUseCounts.Cyan,
                            MDrops = printerInfo.PreviousJobUseCounts.Magenta,
                            YDrops = printerInfo.PreviousJobUseCounts.Yellow,
                            CmyRemainingInPercent = printerInfo.InkRemainingPercenCmyPropertyKey.ToPercentOrZero(),
                            TimeToPrint = printerInfo.PreviousJobDuration
                        };
                        return result;

                    }
                    throw new Exception("Unable to Retrieve Calculator Inputs from " + args.Printer.PrinterName + ".");
                }
                catch (Exception ex)
                {
                    this.GetLogger().Error("Unable to Retrieve Calculator Inputs from " + args.Printer.PrinterName + ".", ex);
                }

                return null;
            }).ConfigureAwait(false);
        }

        public IEnumerable<PrinterInfoModelButton> EnumeratePrinterInfoModels()
        {
            // Deferred projection over the live Printers list; callers enumerating it later see
            // the list as it is then.
            return Printers.Select(p => p.ModelButton);
        }

        public async Task<bool> PausePrintJobAsync()
        {
            // Precondition for this and the other command methods: SelectedPrinterInfo and its
            // PropertiesPiclClient must be set.
            return await SelectedPrinterInfo.PropertiesPiclClient.SendPauseCommandAsync().ConfigureAwait(false);
        }

        public async Task<bool> ResumePrintJobAsync()
        {
            // Resumes from the page after the one currently printing, e.g. CurrentPrintingPage 7
            // resumes at 8.
            bool success = await SelectedPrinterInfo
                .PropertiesPiclClient.SendResumeCommandAsync(SelectedPrinterInfo.BidiInfo.CurrentPrintingPage + 1)
                .ConfigureAwait(false);
            return success;
        }

        public async Task<bool> CancelPrintJobAsync()
        {
            return await SelectedPrinterInfo.PropertiesPiclClient.SendCancelCommandAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Queues the next print-on-demand page while it is below the first job's LabelQuantity;
        /// once it reaches that count the job is cancelled instead. Example: LabelQuantity 10 and
        /// next page 10 cancels.
        /// </summary>
        public async Task<bool> PrintNextOnDemandPage()
        {
            int nextPage = SelectedPrinterInfo.GetNextPrintOnDemandPage();
            if (nextPage < SelectedPrinterInfo.Jobs[0].LabelQuantity)
            {
                return await SelectedPrinterInfo.PropertiesPiclClient.SendAddPageToPrintCommandAsync(nextPage).ConfigureAwait(false);
            }

            return await CancelPrintJobAsync().ConfigureAwait(false);
        }

        public async Task AlignPrintheadAsync()
        {
            await SelectedPrinterInfo.PropertiesPiclClient.SendAlignPrintheadCommandAsync().ConfigureAwait(false);
        }

        public async Task CleanPrintheadAsync()
        {
            await SelectedPrinterInfo.PropertiesPiclClient.SendCleanPrintheadCommandAsync().ConfigureAwait(false);
        }

        public async Task PrintTestLabelAsync(CancellationToken token)
        {
            // Only waits through PretendToPerformMaintenance; no command is sent to the printer.
            await PretendToPerformMaintenance(token);
        }

        public async Task<bool> ValidateForMaintenanceAsync()
        {
            return await Task.Run(() =>
            {
                // False when no printer is selected or it has no bidi info.
                return SelectedPrinterInfo?.BidiInfo?.AreLabelsLargeEnough() ?? false;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Counts 100 steps of 100 ms, about ten seconds, checking the token before each step, then
        /// publishes MaintenanceCompleteEvent. Cancellation throws OperationCanceledException and
        /// skips the event.
        /// </summary>
        private async Task PretendToPerformMaintenance(CancellationToken token)
        {
            double currentProgress = 0;
            double maxProgress = 100;

            while (currentProgress < maxProgress)
            {
                token.ThrowIfCancellationRequested();
                await Task.Delay(100);
                currentProgress++;
            }

            EventAggregator.GetEvent<MaintenanceCompleteEvent>().Publish();
        }

        /// <summary>
        /// Lists sourceFolderPath on the selected printer and uploads each file in turn to the path
        /// built by the callback; an exception from any upload stops the rest.
        /// </summary>
        public async Task UploadPrintLogAsync(string sourceFolderPath, Func<string, string> buildDestinationFilePath)
        {
            List<string> logFiles = await SelectedPrinterInfo.UploadPiclClient.BrowseFolderAsync(sourceFolderPath).ConfigureAwait(false);

            //Filter out the entries that are directories
            foreach (string logFile in logFiles.Where(Path.HasExtension))
            {
                // Entries with no extension are treated as directories, so extensionless files are
                // skipped as well.
                string destinationFilePath = buildDestinationFilePath(logFile);
                await SelectedPrinterInfo.UploadPiclClient.UploadFileAsync(logFile, destinationFilePath).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Applies device records to the printer whose PrinterName equals args.PrinterId and turns
        /// the resulting state changes into events; unknown printers are ignored. The order of
        /// steps matters: later checks read the StreamingJob, LastCompletedJob and
        /// UsageCountsUpdated values set by earlier ones.
        /// </summary>
        private void UpdateBidi(BidiUpdatedEventArgs args)
        {
            FunctionalGroupUpdateEventArgs eventArgs = new FunctionalGroupUpdateEventArgs();
            PrinterInfo printerInfo = Printers.FirstOrDefault(p => p.PrinterName.Equals(args.PrinterId));

            if (printerInfo != null)
            {
                // Picked before the update so a job that was printing when the records arrived is
                // examined afterwards; with no printing job the default pair has a null Value.
                KeyValuePair<string, PiclJobData> printingJob = printerInfo.BidiInfo.Jobs.FirstOrDefault(j => j.Value.IsPrinting);
                // Captured before the update so maintenance completion fires only on a
                // false-to-true change, not on every update.
                var alignPrintHeadsWasCompleteBeforeUpdate = printerInfo.IsAlignPrintheadsComplete;
                var cleanPrintHeadsWasCompleteBeforeUpdate = printerInfo.IsCleanPrintheadsComplete;
                bool printerJustConnected = printerInfo.UpdatePropertiesFromBidi(args.DeviceRecords, eventArgs);
                // The first connection is tracked once, and ShouldTrackAnalytics is cleared
                // afterwards.
                if (printerJustConnected)
                {
                    var analyticsMessage = $"Printer model: {printerInfo.BidiInfo.ProductName}, Serial number: {printerInfo.PrinterID}";
                    AnalyticsService?.TrackEvent("Printer_connected", analyticsMessage, null);
                    printerInfo.ShouldTrackAnalytics = false;
                }

                PiclJobData currentJob = printingJob.Value;
                if (currentJob != null)
                {
                    if (currentJob.IsComplete)
                    {
                        this.GetLogger().Info("Print job " + currentJob.Name + " on " + printerInfo.PrinterName + " completed.");
                        printerInfo.LastCompletedJob = currentJob;
                    }

                    if (currentJob.IsStreaming)
                    {
                        this.GetLogger().Info("Print On Demand job " + currentJob.Name + " on " + printerInfo.PrinterName + " has gone from printing to streaming.");
                        printerInfo.StreamingJob = currentJob;
                    }

                    // The bidi flag is consumed here: copied into UsageCountsUpdated and reset so
                    // the next update does not see it again.
                    if (printerInfo.BidiInfo.UsagePropertiesUpdated)
                    {
                        this.GetLogger().Info("Usage counts for print job " + currentJob.Name + " on " + printerInfo.PrinterName + " updated.");
                        printerInfo.UsageCountsUpdated = true;
                        printerInfo.BidiInfo.UsagePropertiesUpdated = false;
                    }
                }

                // A print-on-demand job that went from streaming back to printing drops its
                // streaming state and any usage flag gathered so far.
                PiclJobData streamingJob = printerInfo.StreamingJob;
                if (streamingJob != null && streamingJob.IsPrinting)
                {
                    this.GetLogger().Info("Print On Demand job " + streamingJob.Name + " on " + printerInfo.PrinterName + " has gone from streaming to printing.");
                    printerInfo.UsageCountsUpdated = false;
                    printerInfo.StreamingJob = null;
                }

                // Only a job still streaming after the previous step counts as a completed
                // print-on-demand job.
                PiclJobData printOnDemandPrintComplete = printerInfo.StreamingJob;
                if (printOnDemandPrintComplete != null && printerInfo.BidiInfo.IsPrintJobComplete)
                {
                    this.GetLogger().Info("Print On Demand job " + printOnDemandPrintComplete.Name + " on " + printerInfo.PrinterName + " completed.");
                    printOnDemandPrintComplete.Status = "Print Complete";
                    printerInfo.LastCompletedJob = printerInfo.StreamingJob;
                }

                // Fires PrintJobCompleteEvent once per job: it needs both fresh usage counts and a
                // completed job, then clears all three values so later updates do not repeat it.
                // The args are the type RetrieveCalculatorInputsAsync takes.
                if ((printerInfo.UsageCountsUpdated || printerInfo.BidiInfo.UsagePropertiesUpdated) &&
                    printerInfo.LastCompletedJob != null)
                {
                    this.GetLogger().Info("Starting calculations for job " + printerInfo.LastCompletedJob.Name + " on printer " + printerInfo.PrinterName + ".");
                    PrintJobCompleteEventArgs continueArgs = new PrintJobCompleteEventArgs
                    {
                        Printer = printerInfo,
                        Job = printerInfo.LastCompletedJob
                    };
                    EventAggregator.GetEvent<PrintJobCompleteEvent>().Publish(continueArgs);
                    printerInfo.LastCompletedJob = null;
                    printerInfo.StreamingJob = null;
                    printerInfo.UsageCountsUpdated = false;
                }

                if ((printerInfo.IsAlignPrintheadsComplete && !alignPrintHeadsWasCompleteBeforeUpdate) ||
                    (printerInfo.IsCleanPrintheadsComplete && !cleanPrintHeadsWasCompleteBeforeUpdate))
                {
                    this.GetLogger().Info("Maintenance job for " + printerInfo.PrinterName + " completed.");
                    EventAggregator.GetEvent<MaintenanceCompleteEvent>().Publish();
                }

                // An auto-align error publishes the same MaintenanceCompleteEvent, so subscribers
                // see maintenance end in both cases.
                if (printerInfo.BidiInfo.IsAutoAlignProcessError)
                {
                    this.GetLogger().Error("Auto Align process error for " + printerInfo.PrinterName + ".");
                    EventAggregator.GetEvent<MaintenanceCompleteEvent>().Publish();
                }

                // Record changes are published only for the selected printer.
                if (printerInfo == SelectedPrinterInfo)
                {
                    EventAggregator.GetEvent<RecordsAvailableEvent>().Publish(eventArgs);
                }
            }
        }

        /// <summary>
        /// Resets a disconnected printer but keeps it in Printers; for the selected printer it
        /// forces the notification and fuel gauge groups to refresh.
        /// </summary>
        private void HandleDisconnectedPrinter(PrinterInfo printerInfo)
        {
            PrinterInfo selectedPrinter = Printers.FirstOrDefault(p => p.Equals(printerInfo));
            if (selectedPrinter != null)
            {
                selectedPrinter.Reset();
                if (SelectedPrinterInfo == selectedPrinter)
                {
                    FunctionalGroupUpdateEventArgs eventArgs = new FunctionalGroupUpdateEventArgs();
                    eventArgs.NotificationsGroup = true;
                    eventArgs.FuelGaugesGroup = true;
                    EventAggregator.GetEvent<RecordsAvailableEvent>().Publish(eventArgs);
                }
            }
        }

        /// <summary>
        /// Removes the printer named in the unplug event and picks a new default only if it was the
        /// selected one.
        /// </summary>
        private void RemoveUnpluggedUsbPrinter(string printerName)
        {
            PrinterInfo printerInfo = Printers.FirstOrDefault(p => p.PrinterName.Equals(printerName));

            if (printerInfo != null && RemovePrinter(printerInfo))
            {
                SetSelectedPrinterToDefault();
            }
        }

        /// <summary>
        /// Reads the remaining level for CMY, K or label from the selected printer; any other
        /// LevelTypes value throws NotSupportedException.
        /// </summary>
        public int LevelTypeValue(LevelTypes level)
        {
            int returnValue;
            switch (level)
            {
                case LevelTypes.CMY:
                    returnValue = SelectedPrinterInfo.LevelsRemaining[LevelTypes.CMY];
                    break;
                case LevelTypes.K:
                    returnValue = SelectedPrinterInfo.LevelsRemaining[LevelTypes.K];
                    break;
                case LevelTypes.Label:
                    returnValue = SelectedPrinterInfo.LevelsRemaining[LevelTypes.Label];
                    break;
                default:
                    throw new NotSupportedException();
            }

            return returnValue;
        }
    }
}
