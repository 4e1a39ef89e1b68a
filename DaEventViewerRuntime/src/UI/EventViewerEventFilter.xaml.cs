/*
 * Code-behind for three level filters (informational, warning and error), each kept as a bool
 * dependency property mirrored to a check box. A property change from a binding and a user click
 * both end in one set method per level. That method writes the check box, then writes the property
 * only when it differs, so the change callback triggered by that write ends the loop. The control
 * also exposes the shared EventViewerRecordsServiceManager instance.
 */
using System.Windows;
using System.Windows.Input;

namespace DaEventViewerRuntime.UI
{
    /// <summary>
    /// Interaction logic for EventViewerEventFilter.xaml
    /// </summary>
    public partial class EventViewerEventFilter
    {
        /// <summary>
        /// Taken from the singleton Instance once, when the control is created.
        /// </summary>
        private readonly EventViewerRecordsServiceManager _eventViewerRecordsServiceManager =
            EventViewerRecordsServiceManager.Instance;

        public EventViewerEventFilter()
        {
            InitializeComponent();
        }

        #region EventViewerOptions local bindable properties

        public bool ShowInformationalEvents
        {
            get => (bool) GetValue(ShowInformationalEventsProperty);
            set => SetValue(ShowInformationalEventsProperty, value);
        }

        /// <summary>
        /// Defaults to false. The change callback pushes every new value, including ones set by
        /// this control, through the set method.
        /// </summary>
        public static readonly DependencyProperty ShowInformationalEventsProperty = DependencyProperty.Register(
            "ShowInformationalEvents", typeof(bool), typeof(EventViewerEventFilter), 
            new PropertyMetadata(false, ShowInformationalEventsChanged));

        private static void ShowInformationalEventsChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            (source as EventViewerEventFilter)?.EventViewerSetShowInformationalEventsValue((source as EventViewerEventFilter).ShowInformationalEvents);
        }

        public bool ShowWarningEvents
        {
            get => (bool) GetValue(ShowWarningEventsProperty);
            set => SetValue(ShowWarningEventsProperty, value);
        }

        /// <summary>
        /// Registered like the informational property: false by default, with a callback into the
        /// warning set method.
        /// </summary>
        public static readonly DependencyProperty ShowWarningEventsProperty = DependencyProperty.Register(
            "ShowWarningEvents", typeof(bool), typeof(EventViewerEventFilter), 
            new PropertyMetadata(false, ShowWarningEventsChanged));

        private static void ShowWarningEventsChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            (source as EventViewerEventFilter)?.EventViewerSetShowWarningEventsValue((source as EventViewerEventFilter).ShowWarningEvents);
        }

        public bool ShowErrorEvents
        {
            get => (bool) GetValue(ShowErrorEventsProperty);
            set => SetValue(ShowErrorEventsProperty, value);
        }

        /// <summary>
        /// Same registration for errors, routing changes to the error set method.
        /// </summary>
        public static readonly DependencyProperty ShowErrorEventsProperty = DependencyProperty.Register(
            "ShowErrorEvents", typeof(bool), typeof(EventViewerEventFilter), 
            new PropertyMetadata(false, ShowErrorEventsChanged));

        private static void ShowErrorEventsChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            (source as EventViewerEventFilter).EventViewerSetShowErrorEventsValue((source as EventViewerEventFilter).ShowErrorEvents);
        }

        #endregion EventViewerOptions local bindable properties

        /// <summary>
        /// Exposes the shared manager instance taken at construction.
        /// </summary>
        public EventViewerRecordsServiceManager EventViewerRecordsServiceManager =>
            _eventViewerRecordsServiceManager;

        #region ShowInformationalEvents checkbox and property methods
        /*****************************************************************
        ***
        ***  Methods associated with the ShowInformationalEvents check box and property
        ***
        *****************************************************************/
        /// <summary>
        /// Event Viewer set the show informational event. Called from local "On" check box and property methods
        /// </summary>
        /// <param name="value">Value to set the property to</param>
        private void EventViewerSetShowInformationalEventsValue(bool value)
        {
            // Example: a click on an unchecked box passes true. The box becomes checked and the
            // property changes from false to true; its callback then calls back here with true,
            // and the equality check stops the loop.
            InformationalEventsCheckBox.IsChecked = value;
            if (ShowInformationalEvents != value)
                ShowInformationalEvents = value;
        }

        private void EventViewerEventFilterShowInformationalEventsClick(object sender, MouseButtonEventArgs e)
        {
            // A null IsChecked is ignored. Otherwise the new value is the inverse of IsChecked as
            // read when this handler runs.
            if (InformationalEventsCheckBox.IsChecked != null)
                EventViewerSetShowInformationalEventsValue(!(bool) InformationalEventsCheckBox.IsChecked);
        }
        #endregion ShowInformationalEvents checkbox and property methods

        #region ShowWarningEvents checkbox and property methods
        /*****************************************************************
        ***
        ***  Methods associated with the ShowWarningEvents check box and property
        ***
        *****************************************************************/
        /// <summary>
        /// Event Viewer set the warning events. Called from local "On" check box and property methods
        /// </summary>
        /// <param name="value">Value to set the property to</param>
        private void EventViewerSetShowWarningEventsValue(bool value)
        {
            // Same pattern as the informational setter: the box is always written, and the
            // property only on a change.
            WarningEventsCheckBox.IsChecked = value;
            if (ShowWarningEvents != value)
                ShowWarningEvents = value;
        }

        private void EventViewerEventFilterShowWarningEventsClick(object sender, MouseButtonEventArgs e)
        {
            // Ignores a null IsChecked and toggles from the box's state as read here.
            if (WarningEventsCheckBox.IsChecked != null)
                EventViewerSetShowWarningEventsValue(!(bool) WarningEventsCheckBox.IsChecked);
        }
        #endregion ShowWarningEvents checkbox and property methods

        #region ShowErrorEvents checkbox and property methods
        /*****************************************************************
        ***
        ***  Methods associated with the ShowErrorEvents check box and property
        ***
        *****************************************************************/
        /// <summary>
        /// Event Viewer set the error events. Called from local "On" check box and property methods
        /// </summary>
        /// <param name="value">Value to set the property to</param>
        private void EventViewerSetShowErrorEventsValue(bool value)
        {
            // Writes the error box, then writes the property only when it differs, which ends the
            // callback round trip.
            ErrorEventsCheckBox.IsChecked = value;
            if (ShowErrorEvents != value)
                ShowErrorEvents = value;
        }

        private void EventViewerEventFilterShowErrorEventsClick(object sender, MouseButtonEventArgs e)
        {
            // Same toggle as the other two levels, ignoring a null IsChecked.
            if (ErrorEventsCheckBox.IsChecked != null)
                EventViewerSetShowErrorEventsValue(!(bool) ErrorEventsCheckBox.IsChecked);
        }
        #endregion ShowErrorEvents checkbox and property methods
    }
}
