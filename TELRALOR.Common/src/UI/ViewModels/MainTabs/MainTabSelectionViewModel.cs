/*
 * Tracks the selected main tab and two display flags: whether the calculator tab is hidden and
 * whether the printer is online. Tab changes come through TabSwitchCommand, which also sends a
 * per-tab analytics event. Printer selection and records-available events re-read the connection
 * state and return the user to the Queue tab when the selected printer is offline, while settings
 * events re-read the hidden flag. The injected constructor runs both handlers once, so the flags
 * are correct before any event arrives.
 */
using System;
using System.Collections.Generic;
using TELRALOR.Common.Exceptions;
using TELRALOR.Common.Extensions;
using TELRALOR.Common.Interfaces.Data;
using TELRALOR.Common.Interfaces.Services;
using TELRALOR.Common.Objects;
using TELRALOR.Common.Objects.Enums;
using TELRALOR.Common.Objects.Events;
using TELRALOR.Common.Objects.Events.Args;
using TELRALOR.Common.UI.Commands;
using TORVOVO.Core.Application;
using Prism.Events;
using Prism.Mvvm;

namespace TELRALOR.Common.UI.ViewModels.MainTabs
{
    public class MainTabSelectionViewModel : BindableBase
    {
        private TabOptions _selectedTab;
        private bool _isPrintCalculatorTabHidden;
        private bool _isPrinterOnline;
        private ISettingsRepo SettingsRepo { get; set; }
        private IPrintEngineService PrintEngineService { get; set; }
        private IAnalyticsService AnalyticsService { get; set; }

        public TabOptions SelectedTab
        {
            get { return _selectedTab; }
            set { SetProperty(ref _selectedTab, value); }
        }

        public bool IsPrintCalculatorTabHidden
        {
            get { return _isPrintCalculatorTabHidden; }
            set { SetProperty(ref _isPrintCalculatorTabHidden, value); }
        }
        
        public bool IsPrinterOnline
        {
            get { return _isPrinterOnline; }
            set { SetProperty(ref _isPrinterOnline, value); }
        }

        public MainTabSelectionViewModel()
        {
            SelectedTab = TabOptions.Queue;
        }

        public MainTabSelectionViewModel(
            ISettingsRepo settingsRepo,
            IPrintEngineService engineService,
            IEventAggregator eventAggregator,
            IAnalyticsService analyticsService)
        {
            SettingsRepo = settingsRepo;
            AnalyticsService = analyticsService;

            SelectedTab = TabOptions.Queue;
            PrintEngineService = engineService;

            // The event payload is ignored, so every records update triggers a connection check.
            eventAggregator.GetEvent<RecordsAvailableEvent>().Subscribe((_) => OnPrinterConnectionChanged());
            eventAggregator.GetEvent<PrinterSelectedEvent>().Subscribe(OnPrinterConnectionChanged);
            eventAggregator.GetEvent<SettingsChangedEvent>().Subscribe(OnSettingsChanged);

            // Sets both flags from the current state, since subscriptions only react to later
            // events.
            OnSettingsChanged();
            OnPrinterConnectionChanged();
        }

        private RelayCommand<TabOptions> _tabSwitchCommand;

        /// <summary>
        /// Created on first access and reused after that.
        /// </summary>
        public RelayCommand<TabOptions> TabSwitchCommand => _tabSwitchCommand ?? (_tabSwitchCommand = new RelayCommand<TabOptions>(
            (TabOptions tabOption) =>
                {
                    SelectedTab = tabOption;

                    // Tab values not listed here map to an empty string, and then no analytics
                    // event is sent.
                    var tabClickedMessage = tabOption switch
                    {
                        TabOptions.Queue => "Queue_Tab_displayed",
                        TabOptions.PrintCalculator => "Calculator_Tab_displayed",
                        TabOptions.Settings => "Settings_Tab_displayed",
                        TabOptions.Maintenance => "Maintenance_Tab_displayed",
                        TabOptions.About => "About_Tab_displayed",
                        _ => string.Empty
                    };

                    if (!string.IsNullOrWhiteSpace(tabClickedMessage))
                    {
                        AnalyticsService?.TrackEvent("Main_Tab_Displayed", tabClickedMessage);
                    }

                }));

        /// <summary>
        /// The calculator tab is hidden whenever the saved settings hide printer history.
        /// </summary>
        private void OnSettingsChanged() => IsPrintCalculatorTabHidden = SettingsRepo.SavedSettings.IsPrinterHistoryHidden;

        private void OnPrinterConnectionChanged()
        {
            // Having no selected printer counts as offline.
            IsPrinterOnline = PrintEngineService.SelectedPrinterInfo?.IsConnected ?? false;
            // When the printer is offline, the user is moved from any other tab back to Queue.
            if (!IsPrinterOnline)
            {
                SelectedTab = TabOptions.Queue;
            }
        }
    }
}
