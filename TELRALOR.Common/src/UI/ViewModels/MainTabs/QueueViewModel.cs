/*
 * Backs the print queue view for the selected printer and serves as the data for its cancel
 * confirmation dialog. The queue collection holds at least one item after every assignment: index
 * 0 stands for the current job and is updated in place, and any further printer jobs follow it.
 * Record and printer selection events rebuild the queue from the printer's job array and refresh
 * the online flag, while a separate event carries the highest notification severity. Pause,
 * resume, print-next-page and cancel act on the item at index 0, report to analytics and call the
 * print engine service.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TELRALOR.Common.Interfaces.Services;
using TELRALOR.Common.Interfaces.UI;
using TELRALOR.Common.Objects.Enums;
using TELRALOR.Common.Objects.Events;
using TELRALOR.Common.Objects.Events.Args;
using TELRALOR.Common.Objects.Printer;
using TELRALOR.Common.Services;
using TORVOVO.Core.Application;
using Prism.Events;
using Prism.Mvvm;

namespace TELRALOR.Common.UI.ViewModels.MainTabs
{
    public class QueueViewModel : BindableBase, IPrintControl, IYesNoDataContext
    {
        /// <summary>
        /// Print Engine Service
        /// </summary>
        private IPrintEngineService PrintEngineService { get; set; }

        /// <summary>
        /// Service for tracking analytics events
        /// </summary>
        private IAnalyticsService AnalyticsService { get; set; }

        /// <summary>
        /// Dialog title
        /// </summary>
        public string DialogTitle => TranslationService.Instance["DeletingPrintJobDialogHeader"];

        /// <summary>
        /// Dialog Message
        /// </summary>
        public string BodyText => TranslationService.Instance["DeletingPrintJobDialogBodyText"];

        /// <summary>
        /// ObservableCollection of PrintJobs currently in the Queue
        /// </summary>
        private ObservableCollection<PrintJobStatusInformation> _printJobStatusInfoCollectionInQueue = new()
        {
            new PrintJobStatusInformation()
        };

        /// <summary>
        /// Index 0 is read without a bounds check by PauseResumeJobAsync, OnYesNoResponse and
        /// UpdatePrintJobsInQueue, so every assignment here keeps at least one item; an empty item
        /// stands for no job.
        /// </summary>
        public ObservableCollection<PrintJobStatusInformation> PrintJobStatusInfoCollectionInQueue
        {
            get => _printJobStatusInfoCollectionInQueue;
            set => SetProperty(ref _printJobStatusInfoCollectionInQueue, value);
        }

        /// <summary>
        /// NotificationSeverity
        /// </summary>
        private NotificationSeverity _highestNotificationSeverity = NotificationSeverity.None;

        /// <summary>
        /// Set from HighestNotificationSeverityUpdatedEvent, which is subscribed without a thread
        /// option, so it is raised on the thread that publishes that event.
        /// </summary>
        public NotificationSeverity HighestNotificationSeverity
        {
            get => _highestNotificationSeverity;
            set => SetProperty(ref _highestNotificationSeverity, value);
        }

        /// <summary>
        /// Returns whether or not the printer is online
        /// </summary>
        private bool _isPrinterOnline;

        /// <summary>
        /// Refreshed from the selected printer's IsConnected on construction and on every queue
        /// update; false when no printer is selected.
        /// </summary>
        public bool IsPrinterOnline
        {
            get => _isPrinterOnline;
            set => SetProperty(ref _isPrinterOnline, value);
        }

        /// <summary>
        /// Parameterized Constructor
        /// </summary>
        /// <param name="engineService">Printer Service</param>
        /// <param name="eventAggregator"></param>
        /// <param name="analyticsService"></param>
        public QueueViewModel(
            IPrintEngineService engineService, 
            IEventAggregator eventAggregator, 
            IAnalyticsService analyticsService)
        {
            this.AnalyticsService = analyticsService;
            this.PrintEngineService = engineService;

            // Takes the current state once at construction, since the subscriptions below only
            // fire on later events.
            IsPrinterOnline = this.PrintEngineService.SelectedPrinterInfo?.IsConnected ?? false;
            UpdatePrintJobsInQueue();

            eventAggregator.GetEvent<RecordsAvailableEvent>().Subscribe(_ => UpdatePrintJobsInQueue(), ThreadOption.UIThread);
            eventAggregator.GetEvent<PrinterSelectedEvent>().Subscribe(UpdatePrintJobsInQueue, ThreadOption.UIThread);

            eventAggregator.GetEvent<HighestNotificationSeverityUpdatedEvent>().Subscribe(ns => this.HighestNotificationSeverity = ns);
        }

        /// <summary>
        /// Fills six sample jobs covering printing, paused, pausing and queued states, with and
        /// without the last page, plus a trailing empty item; no services or subscriptions are set.
        /// </summary>
        public QueueViewModel()
        {
            PrintJobStatusInfoCollectionInQueue = new ObservableCollection<PrintJobStatusInformation>()
            {
                // ReSharper disable StringLiteralTypo
                new()
                {
                    FileToPrintName = "Printing Job",
                    LabelQuantity = 3,
                    PrintMode = "FAST",
                    IsActiveJob = true,
                    Status = TranslationService.Instance["PrintJobPrinting"],
                    QueuePosition = 0
                },
                new()
                {
                    FileToPrintName = "Printing Job - Last Page",
                    LabelQuantity = 3,
                    PrintMode = "FAST",
                    IsActiveJob = true,
                    Status = TranslationService.Instance["PrintJobPrinting"],
                    QueuePosition = 0,
                    IsOnLastPage = true
                },
                new()
                {
                    FileToPrintName = "Paused Job",
                    LabelQuantity = 5,
                    PrintMode = "DEFAULT",
                    IsActiveJob = false,
                    Status = TranslationService.Instance["PrintJobPaused"],
                    QueuePosition = 0
                },
                new()
                {
                    FileToPrintName = "Paused Job - Last Page",
                    LabelQuantity = 5,
                    PrintMode = "DEFAULT",
                    IsActiveJob = false,
                    Status = TranslationService.Instance["PrintJobPaused"],
                    QueuePosition = 0,
                    IsOnLastPage = true
                },
                new()
                {
                    FileToPrintName = "Pausing Job",
                    LabelQuantity = 5,
                    PrintMode = "DEFAULT",
                    IsActiveJob = false,
                    Status = "Print Pausing",
                    QueuePosition = 0
                },
                new()
                {
                    FileToPrintName = "Queued Job",
                    LabelQuantity = 4,
                    PrintMode = "HIGH QUALITY",
                    IsActiveJob = false,
                    Status = TranslationService.Instance["PrintJobQueued"],
                    QueuePosition = 1
                },
                new()
            };

            // ReSharper restore StringLiteralTypo
        }

        public async Task PauseResumeJobAsync()
        {
            // Only index 0 is read. Print-on-demand is checked first, so such a job gets its next
            // page printed and is neither paused, resumed nor tracked.
            bool isPrinting = PrintJobStatusInfoCollectionInQueue[0].IsActiveJob;
            bool isPrintOnDemand = PrintJobStatusInfoCollectionInQueue[0].IsPrintOnDemand;
            string jobName = PrintJobStatusInfoCollectionInQueue[0].FileToPrintName;

            if (isPrintOnDemand)
            {
                await this.PrintEngineService.PrintNextOnDemandPage();
                return;
            }

            // An active job is paused; any other first item, including a paused or queued one, is
            // resumed.
            if (isPrinting)
            {
                await PausePrintJobAsync(jobName);
            }
            else
            {
                await ResumePrintJobAsync(jobName);
            }
        }

        /// <summary>
        /// The job name is read before cancelling so the analytics report names the job that was on
        /// top. A no answer returns true without calling the service, and a yes returns the service
        /// result after the queue is rebuilt.
        /// </summary>
        public async Task<bool> OnYesNoResponse(bool response)
        {
            bool result = true;
            string jobName = PrintJobStatusInfoCollectionInQueue[0].FileToPrintName;

            if (response)
            {
                string report = $"Action: {"Canceled"}, Job name: {jobName}";
                AnalyticsService?.TrackEvent("Queue_Job_Action", report);

                result = await this.PrintEngineService.CancelPrintJobAsync();
                UpdatePrintJobsInQueue();
            }
            else
            {
                string report = $"Action: {"Not Canceled"}, Job name: {jobName}";
                AnalyticsService?.TrackEvent("Queue_Job_Action", report);
            }

            return result;
        }

        private void UpdatePrintJobsInQueue()
        {
            // Null when no printer is selected or it reports no job array; both that and an empty
            // array fall to the else branch.
            PrintJobStatusInformation[] printJobStatusInformation = PrintEngineService.SelectedPrinterInfo?.Jobs;
            
            // ReSharper disable PossibleNullReferenceException
            if (printJobStatusInformation is { Length: > 0 })
            {
                // The first job's fields are copied onto the existing item 0 rather than replacing
                // it, so the same object stays at the head of the collection.
                PrintJobStatusInfoCollectionInQueue[0].FileToPrintName = printJobStatusInformation[0].FileToPrintName;
                PrintJobStatusInfoCollectionInQueue[0].Status = printJobStatusInformation[0].Status;
                PrintJobStatusInfoCollectionInQueue[0].LabelQuantity = printJobStatusInformation[0].LabelQuantity;
                PrintJobStatusInfoCollectionInQueue[0].PrintMode = printJobStatusInformation[0].PrintMode;
                PrintJobStatusInfoCollectionInQueue[0].IsActiveJob = printJobStatusInformation[0].IsActiveJob;
                PrintJobStatusInfoCollectionInQueue[0].QueuePosition = printJobStatusInformation[0].QueuePosition;
                // Example: with LabelQuantity 3 the flag is true when the printer reports
                // CurrentPrintingPage 2, the quantity minus one.
                PrintJobStatusInfoCollectionInQueue[0].IsOnLastPage = 
                    this.PrintEngineService.SelectedPrinterInfo.BidiInfo.CurrentPrintingPage 
                    == printJobStatusInformation[0].LabelQuantity - 1;
                PrintJobStatusInfoCollectionInQueue[0].IsPrintOnDemand = printJobStatusInformation[0].IsPrintOnDemand;

                // It can happen that the collection of print jobs goes down to 1 (no extra items). Therefore in case the collection holds more than 1 element, we remove items.
                while (PrintJobStatusInfoCollectionInQueue.Count > 1)
                {
                    // Removing at index 1 until one item is left drops every older entry while
                    // keeping item 0. For example, 4 items take three removals to leave 1, then a
                    // 3-job array appends its last 2 for a total of 3.
                    PrintJobStatusInfoCollectionInQueue.RemoveAt(1);
                }

                //if there are more than one job in the print jobs array, add the rest to the print job consolidated list
                PrintJobStatusInfoCollectionInQueue.AddRange(printJobStatusInformation.Skip(1));
                // ReSharper restore PossibleNullReferenceException
            }
            else
            {
                // Replaces the whole collection, which raises a change for the property, and
                // leaves one empty item so index 0 still exists.
                PrintJobStatusInfoCollectionInQueue = new ObservableCollection<PrintJobStatusInformation>()
                {
                    new()
                };
            }

            // Runs after both branches, so an empty queue still updates the online flag.
            IsPrinterOnline = this.PrintEngineService.SelectedPrinterInfo?.IsConnected ?? false;
        }

        /// <summary>
        /// Logs the action with the job name, then calls the service, whose pause call takes no job
        /// argument.
        /// </summary>
        private async Task PausePrintJobAsync(string currentPrintJob)
        {
            string report = $"Action: {"Paused"}, Job name: {currentPrintJob}";
            AnalyticsService?.TrackEvent("Queue_Job_Action", report);

            await this.PrintEngineService.PausePrintJobAsync();
        }

        /// <summary>
        /// Mirrors PausePrintJobAsync for resuming: logs the job name, then calls the service's
        /// resume with no job argument.
        /// </summary>
        private async Task ResumePrintJobAsync(string currentPrintJob)
        {
            string report = $"Action: {"Resumed"}, Job name: {currentPrintJob}";
            AnalyticsService?.TrackEvent("Queue_Job_Action", report);

            await this.PrintEngineService.ResumePrintJobAsync();
        }
    }
}
