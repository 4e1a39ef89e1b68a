/*
 * Code-behind for a popup channel picker. It builds one checkable choice per channel from 1 to
 * MaxChannels of the bound ChannelFilterInformation, plus an All choice, and keeps the button
 * text, the choice marks and ChannelsToShow in step. A new ChannelFilterInformation, or a raise of
 * its Loaded callback, rebuilds the choices and copies the marks from ChannelsToShow. User clicks
 * go the other way: they change the marks, write the checked numbers back to ChannelsToShow, raise
 * ChannelFilterInformationUpdated, and refresh only the text and the All mark.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace DaEventViewerRuntime.UI
{
    /// <summary>
    /// Interaction logic for EventViewerChannelFilter.xaml
    /// </summary>
    public partial class EventViewerChannelFilter
    {
        #region MutateChannelOnGrid EventViewerOptions local bindable properties

        public ChannelFilterInformation ChannelFilterInformation
        {
            get => (ChannelFilterInformation) GetValue(ChannelFilterInformationProperty);
            set => SetValue(ChannelFilterInformationProperty, value);
        }

        public static readonly DependencyProperty ChannelFilterInformationProperty = DependencyProperty.Register(
            "ChannelFilterInformation", typeof(ChannelFilterInformation), typeof(EventViewerChannelFilter),
            new PropertyMetadata(null, ChannelFilterInformationChanged));

        /// <summary>
        /// Moves the Loaded callback from the old filter object to the new one, so only the current
        /// one can trigger a rebuild, then rebuilds at once. A null or non-ChannelFilterInformation
        /// new value only detaches.
        /// </summary>
        private static void ChannelFilterInformationChanged(DependencyObject eventViewerChannelFilter, DependencyPropertyChangedEventArgs args)
        {
            EventViewerChannelFilter channelFilter = (EventViewerChannelFilter) eventViewerChannelFilter;

            if (args.OldValue != null)
            {
                ((ChannelFilterInformation) args.OldValue).ChannelFilterInformationLoaded = null;
            }

            if (!(args.NewValue is ChannelFilterInformation)) return;

            ((ChannelFilterInformation)args.NewValue).ChannelFilterInformationLoaded = channelFilter.ChannelFilterInformationLoadedHandler;
            channelFilter.ChannelFilterInformationLoadedHandler();
        }

        /// <summary>
        /// Rebuilds the choice list, then copies check marks from ChannelsToShow, because the fresh
        /// choices are all created unchecked.
        /// </summary>
        private void ChannelFilterInformationLoadedHandler()
        {
            if(_channelFilterChoices !=null)
            {
                CreateChannelNumberChoices();
                UpdateChannelsToShowMenuItems(true);
            }
        }        

        #endregion MutateChannelOnGrid EventViewerOptions local bindable properties

        #region Fields

        /// <summary>
        /// Choices for channels 1 to MaxChannels, bound as the list box items. The list is refilled
        /// in place, so the binding stays valid.
        /// </summary>
        private readonly ObservableCollection<EventViewerChannelFilterChoiceViewModel> _channelFilterChoices =
            new ObservableCollection<EventViewerChannelFilterChoiceViewModel>();

        /// <summary>
        /// The All choice uses channel number 0 and sits outside the list, so it never appears in
        /// ChannelsToShow.
        /// </summary>
        private readonly EventViewerChannelFilterChoiceViewModel _allFilterChoice =
                new EventViewerChannelFilterChoiceViewModel(UI.Resources.DaEventViewerSharedResources.
                    ChannelDropdown_AllChannels, 0, true);
       
        #endregion Fields

        public EventViewerChannelFilter()
        {
            InitializeComponent();

            ChannelListBox.ItemsSource = _channelFilterChoices;
            EventViewerChannelFilterAll.DataContext = _allFilterChoice;

            Loaded += EventViewerChannelFilter_Loaded;
        }

        #region Channel Filter
        /*****************************************************************
        ***
        ***  Methods associated with the Event Viewer channel filter
        ***
        *****************************************************************/
        void EventViewerChannelFilter_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing makes this run only on the first Loaded, so the handlers are not added
            // twice if the control is loaded again.
            Loaded -= EventViewerChannelFilter_Loaded;

            ShowChannelListBoxButton.LayoutUpdated += ShowChannelListBoxButton_LayoutUpdated;
            ChannelListBoxPopup.Closed += ChannelListBoxPopup_Closed;

            CreateChannelNumberChoices();
            UpdateChannelsToShowMenuItems(true);
        }

        private void ChannelListBoxPopup_Closed(object sender, EventArgs e)
        {                       
        }

        /// <summary>
        /// While the popup is open, nudging VerticalOffset and restoring it makes the popup
        /// recompute its position after each layout pass of the button, so it keeps following the
        /// button.
        /// </summary>
        void ShowChannelListBoxButton_LayoutUpdated(object sender, EventArgs e)
        {
            if (ChannelListBoxPopup.IsOpen)
            {
                var originalVerticalOffset = ChannelListBoxPopup.VerticalOffset;
                ChannelListBoxPopup.VerticalOffset = originalVerticalOffset + .01;
                ChannelListBoxPopup.VerticalOffset = originalVerticalOffset;
            }
        }

        /// <summary>
        /// The mark is toggled first so that the rebuilt ChannelsToShow includes this click. The
        /// text refresh passes false so that the marks just set are not overwritten from
        /// ChannelsToShow.
        /// </summary>
        private void HandleChannelFilterChoiceClick(EventViewerChannelFilterChoiceViewModel channelFilterChoice)
        {
            channelFilterChoice.IsChecked = !channelFilterChoice.IsChecked;
            
            if (null != ChannelFilterInformation)
            {
                // Built in list order, so ChannelsToShow is ascending; for example, checking 3 and
                // then 1 gives [1, 3].
                ChannelFilterInformation.ChannelsToShow =
                        _channelFilterChoices.Where(item => item.IsChecked).Select(item => item.ChannelNumber).ToArray();
                if (null != ChannelFilterInformation.ChannelFilterInformationUpdated)
                {
                    ChannelFilterInformation.ChannelFilterInformationUpdated.Invoke();
                }
            }
            UpdateChannelsToShowMenuItems(false);
        }

        /// <summary>
        /// A missing filter or a channel count below 1 counts as all selected. Otherwise there must
        /// be at least MaxChannels entries, and the first MaxChannels sorted values must be exactly
        /// 1, 2, ..., MaxChannels.
        /// </summary>
        private bool AllChannelsAreSelected()
        {
            if (null == ChannelFilterInformation ||
                ChannelFilterInformation.MaxChannels < 1)
            {
                return true;
            }

            if (ChannelFilterInformation.ChannelsToShow.Count() < ChannelFilterInformation.MaxChannels)
            {
                return false;
            }

            // Sorting a clone leaves the order of the shared ChannelsToShow untouched. Example:
            // with MaxChannels 3, [3, 1, 2] sorts to [1, 2, 3] and passes, while [1, 2, 4] fails
            // at the third entry.
            uint[] sortedUnknownChannelsToShow = (uint[])ChannelFilterInformation.ChannelsToShow.Clone();
            Array.Sort(sortedUnknownChannelsToShow);

            for (var index = 1; index <= ChannelFilterInformation.MaxChannels; index++)
            {
                if (sortedUnknownChannelsToShow[index - 1] != index)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Clears first so that repeated loads don't duplicate entries. With MaxChannels 4 it adds
        /// choices named "1" to "4", all unchecked. It adds none when there is no filter or
        /// MaxChannels is below 1.
        /// </summary>
        private void CreateChannelNumberChoices()
        {
            _channelFilterChoices.Clear();
            if (null == ChannelFilterInformation || ChannelFilterInformation.MaxChannels < 1)
            {
                return;
            }
            for (var channelNumberChoice = 1;
                channelNumberChoice <= ChannelFilterInformation.MaxChannels;
                ++channelNumberChoice)
            {
                _channelFilterChoices.Add(
                    new EventViewerChannelFilterChoiceViewModel(channelNumberChoice.ToString(),
                        (uint)channelNumberChoice, false));
            }
        }

        private void UpdateChannelsToShowMenuItems(bool initializeItemChecked)
        {
            // With no usable filter the button shows nothing and the choices are left as they are.
            if (null == ChannelFilterInformation || ChannelFilterInformation.MaxChannels < 1)
            {
                ChannelListBoxButtonText.Text = String.Empty;
                return;
            }

            uint[] unknownChannelsToShow = ChannelFilterInformation.ChannelsToShow;
            _allFilterChoice.IsChecked = AllChannelsAreSelected();

            // When all channels are selected, the button shows the All resource text; one channel
            // shows its number. Otherwise the numbers are joined with the culture list separator
            // and a space, so [1, 3] with a comma separator gives "1, 3", and an empty selection
            // gives an empty string.
            if (AllChannelsAreSelected())
            {
                ChannelListBoxButtonText.Text = UI.Resources.DaEventViewerSharedResources.ChannelDropdown_AllChannels;
            }
            else if (unknownChannelsToShow.Length == 1)
            {
                ChannelListBoxButtonText.Text = unknownChannelsToShow[0].ToString();
            }
            else
            {
                ChannelListBoxButtonText.Text = String.Join(CultureInfo.CurrentCulture.TextInfo.ListSeparator + " ", unknownChannelsToShow);
            }

            // Only the load paths copy marks from ChannelsToShow; the click paths have already set
            // the marks themselves.
            if (initializeItemChecked)
            {
                foreach (EventViewerChannelFilterChoiceViewModel channelFilterChoice in _channelFilterChoices)
                {
                    bool isChecked = unknownChannelsToShow.Contains(channelFilterChoice.ChannelNumber);
                    channelFilterChoice.IsChecked = isChecked;
                }
            }
        }
        /// <summary>
        /// Event Viewer channel filter Show channel list box. When the channel list box button is clicked, the channel filter list box is popped open
        /// </summary>
        /// <param name="sender">Sender of the click</param>
        /// <param name="e">Routed event</param>
        private void EventViewerFilter_ShowChannelListboxButton(object sender, RoutedEventArgs e)
        {
            ChannelListBoxPopup.IsOpen = true;
        }

        /// <summary>
        /// Event Viewer channel filter Channel List box click. When the channel popup is opened and one of the channel numbers is clicked,
        /// the channel checkmark is toggled, the Show(n) channel text is updated, and the events are refreshed.
        /// </summary>
        /// <param name="sender">Sender of the click</param>
        /// <param name="e">Routed event</param>
        private void EventViewerChannelFilter_Click(object sender, MouseButtonEventArgs e)
        {
            // e.Source is the element actually clicked inside the item, and its DataContext is the
            // bound choice. Clicks whose source is not a FrameworkElement are ignored.
            var senderAsFrameworkElement = e.Source as FrameworkElement;
            if (null == senderAsFrameworkElement)
            {
                return;
            }

            var channelFilterChoice = senderAsFrameworkElement.DataContext as EventViewerChannelFilterChoiceViewModel;
            HandleChannelFilterChoiceClick(channelFilterChoice);
        }

        /// <summary>
        /// Event Viewer channel filter "All" channel list click. When the channel popup is opened and the "All" choice is clicked,
        /// all toggle items are cleared or set. 
        /// </summary>
        /// <param name="sender">Sender of the click</param>
        /// <param name="e">Routed event</param>
        private void EventViewerChannelFilterAllClick(object sender, MouseButtonEventArgs e)
        {
            // Holds the state every channel is about to take: the opposite of the All mark before
            // the click.
            var allAreCurrentlySet = !_allFilterChoice.IsChecked;

            foreach (var filterChoice in _channelFilterChoices)
            {
                filterChoice.IsChecked = allAreCurrentlySet;
            }

            if (null != ChannelFilterInformation)
            {
                // Written back as for a single-choice click, so selecting all gives
                // [1..MaxChannels] and clearing all gives an empty array.
                ChannelFilterInformation.ChannelsToShow =
                    _channelFilterChoices.Where(item => item.IsChecked).Select(item => item.ChannelNumber).ToArray();
                if (null != ChannelFilterInformation.ChannelFilterInformationUpdated)
                {
                    ChannelFilterInformation.ChannelFilterInformationUpdated.Invoke();
                }
            }
            
            // The All mark is toggled here, and the update below sets it to match the actual
            // selection.
            _allFilterChoice.IsChecked = !_allFilterChoice.IsChecked;
            // Example: with All unchecked and 3 channels, every item is set and [1, 2, 3] is
            // written. This refresh then leaves All checked and the button showing the All
            // resource text.
            UpdateChannelsToShowMenuItems(false);
        }
        #endregion Channel Filter

    }
}
