/*
 * Code-behind for the event viewer settings view. The constructor builds the option lists that the
 * XAML binds to; each item pairs an enum value with a display name. Every list except the
 * notification triggers is sorted by display name, and the notification trigger set depends on the
 * query mode. Dependency properties hold the chosen settings. The mouse-down handlers toggle
 * single flag bits in the two trigger properties. The test button passes the server name to an
 * injected ITestServerConnection and shows the outcome in a message box.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using DaEventViewerRuntime.Logging;
using DaEventViewerRuntime.UI.Resources;
using TORVOVO.Presentation;

namespace DaEventViewerRuntime.UI
{
    /// <summary>
    /// Interaction logic for EventViewerSettings.xaml, the UI shown in the EventViewerSettings tab of the options
    /// dialogs.  Usually accessed via the EventViewerSettingsSimple wrapper.
    /// </summary>
    public partial class EventViewerSettings
    {
        /// <summary>
        /// Fixed at construction and used only to choose which notification triggers are offered.
        /// </summary>
        private EventViewerQueryMode _eventViewerQueryMode;

        #region Constructors

        /// <summary>
        /// Constructor for the EventViewerSettings class.
        /// </summary>
        /// <param name="eventViewerQueryMode">
        /// How the EventViewerSettings UI should be displayed, simple or advanced.
        /// </param>
        public EventViewerSettings(EventViewerQueryMode eventViewerQueryMode)
        {
            _eventViewerQueryMode = eventViewerQueryMode;

            // The option lists are built before InitializeComponent so they already exist when the
            // XAML loads. They are plain properties without change notification, so a later
            // reassignment would not reach a binding that has already read them.
            CloseWindowBehaviorOptions = new List<CloseWindowBehaviorViewModel>
            {
                new CloseWindowBehaviorViewModel(CloseWindowBehavior.Exit, DaEventViewerSharedResources.CloseWindowBehaviorExit),
                new CloseWindowBehaviorViewModel(CloseWindowBehavior.Minimize, DaEventViewerSharedResources.CloseWindowBehaviorMinimize)
            };
            // Sort uses the items' IComparable, which compares display names, so the order follows
            // the resource text and not the enum order.
            CloseWindowBehaviorOptions.Sort();

            MinimizeWindowBehaviorOptions = new List<MinimizeWindowBehaviorViewModel>
            {
                new MinimizeWindowBehaviorViewModel(MinimizeWindowBehavior.MinimizeToTray, DaEventViewerSharedResources.MinimizeBehaviorTray),
                new MinimizeWindowBehaviorViewModel(MinimizeWindowBehavior.MinimizeToTaskbar, DaEventViewerSharedResources.MinimizeBehaviorTaskbar)
            };
            MinimizeWindowBehaviorOptions.Sort();

            NotificationBehaviorOptions = new List<NotificationBehaviorViewModel>
            {
                new NotificationBehaviorViewModel(NotificationBehavior.DisplayedNotificationsDoNotConfirm, DaEventViewerSharedResources.NotificationBehaviorNoConfirm),
                new NotificationBehaviorViewModel(NotificationBehavior.DisplayedNotificationsConfirm, DaEventViewerSharedResources.NotificationBehaviorConfirm)
            };
            NotificationBehaviorOptions.Sort();

            // Advanced mode offers all eleven triggers in the order written here, while simple
            // mode offers only the three print job triggers. This list is not sorted, so the
            // written order is the order shown.
            if (_eventViewerQueryMode == EventViewerQueryMode.Advanced)
            {
                NotificationTriggerOptions = new List<NotificationTriggerViewModel>
                {
                    new NotificationTriggerViewModel(NotificationTrigger.PrintJobError, DaEventViewerSharedResources.NotificationTriggerPrintJobErrorRecord),
                    new NotificationTriggerViewModel(NotificationTrigger.PrintJobWarning, DaEventViewerSharedResources.NotificationTriggerPrintJobWarning),
                    new NotificationTriggerViewModel(NotificationTrigger.PrintJobStatus, DaEventViewerSharedResources.NotificationTriggerPrintJobStatusRecord),
                    new NotificationTriggerViewModel(NotificationTrigger.ChannelStatus, DaEventViewerSharedResources.NotificationTriggerChannelStatus),
                    new NotificationTriggerViewModel(NotificationTrigger.ServiceStatus, DaEventViewerSharedResources.NotificationTriggerServiceStatus),
                    new NotificationTriggerViewModel(NotificationTrigger.ServiceWarning, DaEventViewerSharedResources.NotificationTriggerServiceWarning),
                    new NotificationTriggerViewModel(NotificationTrigger.ServiceError, DaEventViewerSharedResources.NotificationTriggerServiceError),
                    new NotificationTriggerViewModel(NotificationTrigger.ThrownException, DaEventViewerSharedResources.NotificationTriggerThrownException),
                    new NotificationTriggerViewModel(NotificationTrigger.NotificationError, DaEventViewerSharedResources.NotificationTriggerNotificationError),
                    new NotificationTriggerViewModel(NotificationTrigger.NotificationWarning, DaEventViewerSharedResources.NotificationTriggerNotificationWarning),
                    new NotificationTriggerViewModel(NotificationTrigger.NotificationStatus, DaEventViewerSharedResources.NotificationTriggerNotificationStatus)
                };
            }
            else
            {
                NotificationTriggerOptions = new List<NotificationTriggerViewModel>
                {
                    new NotificationTriggerViewModel(NotificationTrigger.PrintJobStatus, DaEventViewerSharedResources.NotificationTriggerPrintJobStatusRecord),
                    new NotificationTriggerViewModel(NotificationTrigger.PrintJobWarning, DaEventViewerSharedResources.NotificationTriggerPrintJobWarning),
                    new NotificationTriggerViewModel(NotificationTrigger.PrintJobError, DaEventViewerSharedResources.NotificationTriggerPrintJobErrorRecord)
                };
            }

            // The data source list is the same three print job triggers in both modes, sorted by
            // display name.
            DataSourceTriggerOptions = new List<NotificationTriggerViewModel>
            {
                new NotificationTriggerViewModel(NotificationTrigger.PrintJobError, DaEventViewerSharedResources.NotificationTriggerPrintJobErrorRecord),
                new NotificationTriggerViewModel(NotificationTrigger.PrintJobWarning, DaEventViewerSharedResources.NotificationTriggerPrintJobWarning),
                new NotificationTriggerViewModel(NotificationTrigger.PrintJobStatus, DaEventViewerSharedResources.NotificationTriggerPrintJobStatusRecord)
            };
            DataSourceTriggerOptions.Sort();

            ApplicationStartupBehaviorOptions = new List<ApplicationStartupBehaviorViewModel>
            {
                new ApplicationStartupBehaviorViewModel(DaEventViewerRuntime.UI.ApplicationStartupBehavior.AutoStart, DaEventViewerSharedResources.StartupBehaviorAutomatic),
                new ApplicationStartupBehaviorViewModel(DaEventViewerRuntime.UI.ApplicationStartupBehavior.ManualStart, DaEventViewerSharedResources.StartupBehaviorManual),
            };
            ApplicationStartupBehaviorOptions.Sort();

            InitializeComponent();

            // Loaded is used so that the tab selection happens after the template's named elements
            // exist.
            Loaded += EventViewerSettings_Loaded;
        }

        private void EventViewerSettings_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control is re-added to the visual tree, so the
            // handler unsubscribes and the server name tab is forced only on the first load.
            Loaded -= EventViewerSettings_Loaded;
            EventViewerSettingsServerNameTab.IsSelected = true;
        }
        #endregion

        #region Dependency Properties

        /// <summary>
        /// Holds several triggers combined in one value (the click handlers OR and mask bits into
        /// it). The default is PrintJobError alone.
        /// </summary>
        public static readonly DependencyProperty NotificationTriggersProperty = DependencyProperty.Register(
            "NotificationTriggers", typeof(NotificationTrigger), typeof(EventViewerSettings),
            new UIPropertyMetadata(NotificationTrigger.PrintJobError));

        public static readonly DependencyProperty DataSourceTriggersProperty = DependencyProperty.Register(
            "DataSourceTriggers", typeof(NotificationTrigger), typeof(EventViewerSettings), new UIPropertyMetadata(NotificationTrigger.PrintJobError));

        public static readonly DependencyProperty NotificationBehaviorProperty = DependencyProperty.Register(
            "NotificationBehavior", typeof(NotificationBehavior), typeof(EventViewerSettings),
            new UIPropertyMetadata(NotificationBehavior.DisplayedNotificationsDoNotConfirm));

        public static readonly DependencyProperty MinimizeWindowBehaviorProperty = DependencyProperty.Register(
            "MinimizeWindowBehavior", typeof(MinimizeWindowBehavior), typeof(EventViewerSettings),
            new UIPropertyMetadata(MinimizeWindowBehavior.MinimizeToTray));

        public static readonly DependencyProperty CloseWindowBehaviorProperty = DependencyProperty.Register(
            "CloseWindowBehavior", typeof(CloseWindowBehavior), typeof(EventViewerSettings), new UIPropertyMetadata(CloseWindowBehavior.Minimize));

        /// <summary>
        /// Defaults to an empty string, not null, so TestServerConnectionClick always passes a
        /// string until a binding or caller sets one.
        /// </summary>
        public static readonly DependencyProperty ServerHostNameOrIpAddressProperty = DependencyProperty.Register(
            "ServerHostNameOrIpAddress", typeof(string), typeof(EventViewerSettings), new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// Registered as the enum type, although the CLR wrapper below exposes it as a string.
        /// </summary>
        public static readonly DependencyProperty ApplicationStartupBehaviorProperty = DependencyProperty.Register(
            "ApplicationStartupBehavior", typeof(ApplicationStartupBehavior), typeof(EventViewerSettings),
            new UIPropertyMetadata(DaEventViewerRuntime.UI.ApplicationStartupBehavior.ManualStart));

        public static readonly DependencyProperty AboutViewModelProperty = DependencyProperty.Register(
            "AboutViewModel", typeof(EventViewerAboutViewModel), typeof(EventViewerSettings), new UIPropertyMetadata(null));

        /// <summary>
        /// Supplies the connection test. While it is null, the test button only writes a log entry.
        /// </summary>
        public static readonly DependencyProperty ITestServerConnectionProperty = DependencyProperty.Register(
            "ITestServerConnection", typeof(ITestServerConnection), typeof(EventViewerSettings), new UIPropertyMetadata(null));

        #endregion

        #region Public Properties

        /// <summary>
        /// WPF bindings call GetValue and SetValue directly and skip these wrappers, so any logic
        /// added to a getter or setter would not run for bound updates.
        /// </summary>
        public NotificationTrigger NotificationTriggers
        {
            get => (NotificationTrigger)GetValue(NotificationTriggersProperty);

            set => SetValue(NotificationTriggersProperty, value);
        }

        public NotificationTrigger DataSourceTriggers
        {
            get => (NotificationTrigger)GetValue(DataSourceTriggersProperty);

            set => SetValue(DataSourceTriggersProperty, value);
        }

        public NotificationBehavior NotificationBehavior
        {
            get => (NotificationBehavior)GetValue(NotificationBehaviorProperty);

            set => SetValue(NotificationBehaviorProperty, value);
        }

        public MinimizeWindowBehavior MinimizeWindowBehavior
        {
            get => (MinimizeWindowBehavior)GetValue(MinimizeWindowBehaviorProperty);

            set => SetValue(MinimizeWindowBehaviorProperty, value);
        }

        public CloseWindowBehavior CloseWindowBehavior
        {
            get => (CloseWindowBehavior)GetValue(CloseWindowBehaviorProperty);

            set => SetValue(CloseWindowBehaviorProperty, value);
        }

        public string ServerHostNameOrIpAddress
        {
            get => (string)GetValue(ServerHostNameOrIpAddressProperty);

            set => SetValue(ServerHostNameOrIpAddressProperty, value);
        }

        /// <summary>
        /// The CLR wrapper is typed string while the registered property type is the
        /// ApplicationStartupBehavior enum, so the getter and setter convert between the enum
        /// value and its name.
        /// </summary>
        public string ApplicationStartupBehavior
        {
            // Returns the enum member name, for example "ManualStart" for the default value.
            get => GetValue(ApplicationStartupBehaviorProperty).ToString();

            // Enum.Parse is case-sensitive here and throws for a null or unknown name, so only
            // exact member names are accepted.
            set => SetValue(ApplicationStartupBehaviorProperty, Enum.Parse(typeof(DaEventViewerRuntime.UI.ApplicationStartupBehavior), value));
        }

        public EventViewerAboutViewModel AboutViewModel
        {
            get => (EventViewerAboutViewModel)GetValue(AboutViewModelProperty);
            set => SetValue(AboutViewModelProperty, value);
        }

        public ITestServerConnection ITestServerConnection
        {
            get => (ITestServerConnection)GetValue(ITestServerConnectionProperty);
            set => SetValue(ITestServerConnectionProperty, value);
        }
        #endregion

        #region Public Properties

        public List<CloseWindowBehaviorViewModel> CloseWindowBehaviorOptions { get; private set; }

        public List<NotificationTriggerViewModel> DataSourceTriggerOptions { get; private set; }

        public List<NotificationTriggerViewModel> NotificationTriggerOptions { get; private set; }

        public List<MinimizeWindowBehaviorViewModel> MinimizeWindowBehaviorOptions { get; private set; }

        public List<NotificationBehaviorViewModel> NotificationBehaviorOptions { get; private set; }

        public List<ApplicationStartupBehaviorViewModel> ApplicationStartupBehaviorOptions { get; private set; }
        #endregion

        #region Private Methods

        /// <summary>
        /// Expects the sender to be a FrameworkElement whose DataContext is a
        /// NotificationTriggerViewModel. For any other sender one of the casts gives null and the
        /// next member access throws.
        /// </summary>
        private void NotificationTrigger_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var senderAsFrameworkElement = sender as FrameworkElement;

            var viewModel = senderAsFrameworkElement.DataContext as NotificationTriggerViewModel;

            var notificationTrigger = viewModel.NotificationTrigger;

            // Toggles one bit. With PrintJobError|PrintJobWarning set, a click on PrintJobWarning
            // finds the flag and clears it, leaving PrintJobError; a click on PrintJobStatus adds
            // that bit.
            if (!NotificationTriggers.HasFlag(notificationTrigger))
            {
                NotificationTriggers |= notificationTrigger;
            }
            else
            {
                // Masks out only the clicked trigger's bits and keeps the others. The assignment
                // goes through SetValue, so bound controls are refreshed.
                NotificationTriggers &= ~notificationTrigger;
            }
        }

        /// <summary>
        /// Same toggle as NotificationTrigger_MouseDown, applied to DataSourceTriggers.
        /// </summary>
        private void DataSourceTrigger_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var senderAsFrameworkElement = sender as FrameworkElement;

            var viewModel = senderAsFrameworkElement.DataContext as NotificationTriggerViewModel;

            var notificationTrigger = viewModel.NotificationTrigger;

            if (!DataSourceTriggers.HasFlag(notificationTrigger))
            {
                DataSourceTriggers |= notificationTrigger;
            }
            else
            {
                DataSourceTriggers &= ~notificationTrigger;
            }
        }

        /// <summary>
        /// A single static instance is shared by every settings view and titles its dialogs with
        /// the application title.
        /// </summary>
        private static readonly MessageService _messageService = new MessageService(DaEventViewerSharedResources.ApplicationTitle);

        /// <summary>
        /// As a WPF event handler, the code after the await resumes on the UI thread, which lets it
        /// update the progress bar and text controls.
        /// </summary>
        private async void TestServerConnectionClick(object sender, RoutedEventArgs e)
        {
            // Just pass on the server name and let the ITestServerConnection do the testing.
            var testServerConnectionEventArgs = new TestServerConnectionEventArgs(ServerHostNameOrIpAddress);

            // The property is read once, so the null check and the call use the same instance.
            var testServerConnectionInterface = ITestServerConnection;
            if (testServerConnectionInterface != null)
            {
                // Shows progress and hides any earlier result text before waiting for the test.
                TestingProgressBar.Visibility = Visibility.Visible;

                TestConnectionResult.Visibility = Visibility.Hidden;
                TestConnectionResultText.Text = string.Empty;

                var eventViewerResult = await testServerConnectionInterface.TestServerConnection(testServerConnectionEventArgs);

                // Hidden again once the test returns, whichever status it reports.
                TestingProgressBar.Visibility = Visibility.Hidden;

                // Only the Exception status counts as a failure; every other status is reported as
                // success. The failure dialog includes the exception's message and offers its
                // details for copying.
                if (eventViewerResult.EventViewerStatus == EventViewerStatus.Exception)
                {
                    var messageBoxText = string.Format(DaEventViewerSharedResources.TestServerConnectionFailureText,
                        eventViewerResult.SessionedException.Exception.Message);

                    _messageService.ShowError(null, messageBoxText, DaEventViewerSharedResources.CopyDetails_Text,
                        eventViewerResult.SessionedException.Exception);
                }
                else
                {
                    _messageService.ShowMessage(null, DaEventViewerSharedResources.TestServerConnectionSuccessText);
                }
            }
            else
            {
                // With no tester set, the user sees no dialog; the failure appears only in the
                // log.
                DaLogger.Instance.Error("TestServerConnectionClick - testServerConnectionInterface is null");
            }
        }
        #endregion
    }
}
