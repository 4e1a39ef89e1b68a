/*
 * Backs a print cost calculator view: it lists recent print jobs from the history service and
 * shows editable label, black and color supply prices for the selected printer. Prism events drive
 * the refreshes. Selecting a printer reloads history and parts, and a finished calculation reloads
 * history only. A records event with its calculator flag set loads history once and then reloads
 * parts if the label supply changed. Prices are read from and saved to the settings repository per
 * printer and label supply, held as doubles but exposed as culture-formatted strings. The
 * parameterless constructor fills fixed sample values instead.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TELRALOR.Common.Interfaces;
using TELRALOR.Common.Interfaces.Data;
using TELRALOR.Common.Interfaces.Services;
using TELRALOR.Common.Objects.Calculator;
using TELRALOR.Common.Objects.Events;
using TELRALOR.Common.Objects.Events.Args;
using TELRALOR.Common.Objects.Printer;
using TELRALOR.Common.UI.Commands;
using TORVOVO.Core.Application;
using Prism.Events;
using Prism.Mvvm;

namespace TELRALOR.Common.UI.ViewModels.MainTabs
{
    /// <summary>
    /// Class that contains the required view controls for the Print Calculator view
    /// </summary>
    public class PrintCalculatorViewModel : BindableBase
    {
        /// <summary>
        /// These services stay null on an instance built by the parameterless constructor; the
        /// handlers and commands that use them are only wired in the injecting constructor.
        /// </summary>
        private IPrintHistoryService PrintHistoryService { get; set; }
        private IPrintEngineService PrintEngineService { get; set; }
        private ISettingsRepo SettingsRepo { get; set; }
        /// <summary>
        /// Record loaded by UpdatePartsAsync for the current printer and label supply. The price
        /// setters write into it and UpdatePrices saves it, and it stays null until the first parts
        /// load.
        /// </summary>
        private IPartsPrices PartsPrices { get; set; }
        private IAnalyticsService AnalyticsService { get; set; }
        /// <summary>
        /// Only UpdatePrices reads this flag, skipping its save while it is false; UpdatePartsAsync
        /// lowers it while it writes the loaded prices into the price properties.
        /// </summary>
        private bool _shouldUpdateDatabase = true;

        public IPartsInfo PartsInfo
        {
            get => _partsInfo;
            set => SetProperty(ref _partsInfo, value);
        }

        private double _colorPrice = 0;
        public string ColorPrice
        {
            // Formats with two decimals and group separators in the current culture, e.g. 1234.5
            // shows as 1,234.50 under en-US; UpdateCulture re-raises the change so the text is
            // re-formatted after a language switch.
            get => string.Format("{0:N2}", _colorPrice);
            set
            {
                // Text that does not parse is ignored and the previous price is kept; the default
                // parse accepts group separators, so the getter's formatted text reads back as the
                // same number.
                if (double.TryParse(value, out double colorNumber))
                {
                    // SetProperty returns true only when the value differs, so PartsPrices is
                    // written only on a real change and is left alone while it is null.
                    bool hasChanged = SetProperty(ref _colorPrice, colorNumber);
                    if (hasChanged && this.PartsPrices != null)
                    {
                        this.PartsPrices.CmyCartridgePrice = colorNumber;
                    }
                }
            }
        }

        /// <summary>
        /// Same parse, change check and write-through as ColorPrice, targeting the black cartridge
        /// price.
        /// </summary>
        private double _blackPrice = 0;
        public string BlackPrice
        {
            get => string.Format("{0:N2}", _blackPrice);
            set
            {
                if (double.TryParse(value, out double blackNumber))
                {
                    bool hasChanged = SetProperty(ref _blackPrice, blackNumber);
                    if (hasChanged && this.PartsPrices != null)
                    {
                        this.PartsPrices.KCartridgePrice = blackNumber;
                    }
                }
            }
        }

        /// <summary>
        /// Same parse, change check and write-through as ColorPrice, targeting the label supply
        /// price.
        /// </summary>
        private double _labelPrice = 0;
        public string LabelPrice
        {
            get => string.Format("{0:N2}", _labelPrice);
            set
            {
                if (double.TryParse(value, out double labelNumber))
                {
                    bool hasChanged = SetProperty(ref _labelPrice, labelNumber);
                    if (hasChanged && this.PartsPrices != null)
                    {
                        this.PartsPrices.LabelSupplyPrice = labelNumber;
                    }
                }
            }
        }

        /// <summary>
        /// True only while a selected printer has at least one history entry loaded; it is cleared
        /// at the start of every history reload and when the history is cleared.
        /// </summary>
        private bool _isExportActive = false;
        public bool IsExportActive
        {
            get => _isExportActive;
            set => SetProperty(ref _isExportActive, value);
        }

        private ObservableCollection<IPrintAudit> _jobs = new ObservableCollection<IPrintAudit>();
        public ObservableCollection<IPrintAudit> Jobs
        {
            get => _jobs;
            set => SetProperty(ref _jobs, value);
        }

        private string _oldLabelSupply;
        private IPartsInfo _partsInfo;
        private IPrintAudit _selectedJob;
        /// <summary>
        /// Set by the combo box mouse click command so that only selections made by clicking are
        /// reported to analytics.
        /// </summary>
        private bool _wasJobComboItemClicked = false;

        public IPrintAudit SelectedJob
        {
            get => _selectedJob;
            set
            {
                SetProperty(ref _selectedJob, value);
            }
        }

        public bool WasJobComboItemClicked
        {
            get => _wasJobComboItemClicked;
            set => SetProperty(ref _wasJobComboItemClicked, value);
        }

        public ICommand PriceEnteredCommand { get; set; }

        public ICommand JobSelectionMouseClickCommand { get; set; }

        public ICommand JobSelectionCommand { get; set; }

        /// <summary>
        /// Fills sample data with no services or event subscriptions: nine jobs named Print Job 2
        /// to Print Job 10, then the detailed Print Job 1 appended last and selected.
        /// </summary>
        public PrintCalculatorViewModel()
        {
            // Create demo item list
            // ReSharper disable StringLiteralTypo
            Jobs.AddRange(Enumerable.Range(2, 9).Select(n => $"Print Job {n}").Select(n => new Calculation { PrintJob = n }));

            SelectedJob = new Calculation
            {
                PrintJob = "Print Job 1",
                Quantity = "10",
                Mode = "DRAFT",
                Dimensions = "101.6 MM W X 152.4 M H",
                TotalCost = "999.99",
                KPrice = "99.99",
                KCostPerPrint = "0.3456",
                KTimePerPrint = "18.5 secs",
                KFullCount = "1,024 mL",
                KRemaining = "950 mL",
                CmyPrice = "100.99",
                CmyCostPerPrint = "0.9876",
                CmyTimePerPrint = "20.5 secs",
                CmyFullCount = "999 mL",
                CmyRemaining = "850 mL",
                LabelSupplyPrice = "150.99",
                LabelCostPerPrint = "0.6758",
                LabelTimePerPrint = "15.5 secs",
                LabelLengthOrCount = "300 ft",
                LabelRemaining = "250 ft",
                IsContinuous = true
            };

            PartsInfo = new InstalledPartsInfo
            {
                LabelSupplyId = "JX0-29-7425J",
                KCartridgeNumber = "Cartridge #",
                CmyCartridgeNumber = "Cartridge #"
            };

            // ReSharper restore StringLiteralTypo
            Jobs.Add(SelectedJob);

            // Default prices
            _labelPrice = _colorPrice = _blackPrice = 9999.99d;

            // The prices above were set on the backing fields, so no change notification fires and
            // nothing is written to PartsPrices, which is null here.
            IsExportActive = true;
        }

        public PrintCalculatorViewModel(IPrintHistoryService printHistoryService, IPrintEngineService printEngineService,
            ISettingsRepo settingsRepo, IEventAggregator eventAggregator, IAnalyticsService analyticsService)
        {
            AnalyticsService = analyticsService;
            PrintHistoryService = printHistoryService;
            PrintEngineService = printEngineService;
            SettingsRepo = settingsRepo;

            // Only re-raises the three price properties so their text is re-formatted for the new
            // culture; the stored numbers are unchanged.
            eventAggregator.GetEvent<LanguageUpdatedEvent>().Subscribe(UpdateCulture);
            eventAggregator.GetEvent<PrintHistoryClearedEvent>().Subscribe(() => IsExportActive = false, ThreadOption.UIThread);
            // A printer change reloads history and forces a parts reload, while a finished
            // calculation only reloads history.
            eventAggregator.GetEvent<PrinterSelectedEvent>().Subscribe(async () => await UpdateCalculationsAsync(true), ThreadOption.UIThread);
            eventAggregator.GetEvent<PrintCalculationCompleteEvent>().Subscribe(async () => await UpdateCalculationsAsync(false), ThreadOption.UIThread);

            // Handled only when the event payload's PrintCalculatorGroup is true; the false
            // argument keeps a weak reference to the handler.
            eventAggregator.GetEvent<RecordsAvailableEvent>().Subscribe(async (e) => await UpdateFromBidiAsync().ConfigureAwait(false),
                ThreadOption.UIThread, false,
                x => x.PrintCalculatorGroup);

            // The mouse click command arms WasJobComboItemClicked and the selection command
            // consumes it. Selection changes made in code, such as the first job being selected
            // after a history reload, are therefore not tracked.
            JobSelectionCommand = new RelayCommand(selectionChange => SendJobSelectionUsedEventToAnalytics());
            PriceEnteredCommand = new RelayCommand(content => UpdatePrices(content));
            JobSelectionMouseClickCommand = new RelayCommand(clickEvent => WasJobComboItemClicked = true);

            if (PrintEngineService.SelectedPrinterInfo != null && Jobs.Count == 0)
            {
                // Starts the history and parts load without blocking the constructor. It only runs
                // when a printer is already selected at construction.
                _ = UpdateCalculationsAsync(true);
            }
        }

        private void SendJobSelectionUsedEventToAnalytics()
        {
            if (WasJobComboItemClicked)
            {
                AnalyticsService?.TrackEvent("Calculator_Print_Job_selected");
            }
            WasJobComboItemClicked = false;
        }

        private void UpdateCulture()
        {
            RaisePropertyChanged("ColorPrice");
            RaisePropertyChanged("BlackPrice");
            RaisePropertyChanged("LabelPrice");
        }

        /// <summary>
        /// History is fetched here only while Jobs is empty, so later record events refresh just
        /// the parts, and those are skipped unless the label supply id changed.
        /// </summary>
        private async Task UpdateFromBidiAsync()
        {
            if (Jobs.Count == 0)
            {
                await UpdatePrintHistoryAsync(); //Updates print history the first time the print calculator is used
            }
            await UpdatePartsAsync(); //Updates parts only (including Bidi Cumalative)
        }

        /// <summary>
        /// With no printer, export is turned off and nothing is loaded. Otherwise history is
        /// reloaded and, when updateParts is true, parts are reloaded even if the label supply is
        /// unchanged.
        /// </summary>
        private async Task UpdateCalculationsAsync(bool updateParts)
        {
            if (PrintEngineService.SelectedPrinterInfo == null)
            {
                IsExportActive = false;
                return;
            }

            await UpdatePrintHistoryAsync(); //Updates print history

            if (updateParts)
            {
                await UpdatePartsAsync(true); //Updates parts only (including Bidi Cumalative)
            }
        }

        private async Task UpdatePrintHistoryAsync()
        {
            // Export stays off while the history is awaited and the list replaced, then is turned
            // on only if any job came back.
            IsExportActive = false;

            var recentJobs = await this.PrintHistoryService.EnumerateRecentPrintHistoryAsync();
            this.Jobs.Clear();
            this.Jobs.AddRange(recentJobs);
            // Selects the first returned job, or null when the history is empty.
            this.SelectedJob = this.Jobs.FirstOrDefault();

            IsExportActive = recentJobs.Any();
        }

        private async Task UpdatePartsAsync(bool hasSelectedPrinterChanged = false)
        {
            // Example: with _oldLabelSupply "A" and the printer still reporting "A", a records
            // event returns here, while a printer selection passes true and reloads; a blank
            // remembered id never causes a skip.
            if (PrintEngineService.SelectedPrinterInfo == null
                || (
                    !String.IsNullOrWhiteSpace(_oldLabelSupply) &&
                    _oldLabelSupply == PrintEngineService.SelectedPrinterInfo.InstalledParts.LabelSupplyId
                    && !hasSelectedPrinterChanged)
                )
            {
                //Ignore when:
                //  No printer selected
                //  Part number hasn't changed
                return;
            }

            PartsInfo = PrintEngineService.SelectedPrinterInfo.InstalledParts;

            // Toggle shouldUpdateDatabase off when we are setting the parts
            // to prevent weirdness with updating the database
            PartsPrices = await SettingsRepo.GetOrAddPricesAsync(PrintEngineService.SelectedPrinterInfo.PrinterID, PartsInfo.LabelSupplyId);
            // Prices come back for this printer id and label supply, created if absent. The flag
            // is lowered around the three setters, which push the loaded values back into that
            // same record.
            _shouldUpdateDatabase = false;
            LabelPrice = PartsPrices.LabelSupplyPrice.ToString();
            BlackPrice = PartsPrices.KCartridgePrice.ToString();
            ColorPrice = PartsPrices.CmyCartridgePrice.ToString();
            _shouldUpdateDatabase = true;

            // Stored only after the prices have loaded, so if the repository call throws, the
            // previous id is kept and the next records event tries again.
            _oldLabelSupply = PartsInfo.LabelSupplyId; //Remember npart number for checking last printer ID
        }

        /// <summary>
        /// Runs from PriceEnteredCommand with a string array holding the entered value at index 0
        /// and the price type at index 1; other parameter types are ignored. The value is not
        /// parsed here because the bound price setters have already updated PartsPrices. This
        /// method saves that record for the selected printer without awaiting the save.
        /// </summary>
        private void UpdatePrices(object contents)
        {
            if (contents is string[] updatedValues)
            {
                string value = updatedValues[0];
                string type = updatedValues[1];
                if (value != null)
                {
                    string report = $"Type: {type}, Value: {value}";
                    AnalyticsService?.TrackEvent("Calculator_Values_entered", report);
                }

                if (_shouldUpdateDatabase && PrintEngineService.SelectedPrinterInfo != null && PartsPrices != null)
                {
                    SettingsRepo.UpdateOrAddPricesAsync(PrintEngineService.SelectedPrinterInfo.PrinterID, PartsPrices);
                }
            }
        }
    }
}
