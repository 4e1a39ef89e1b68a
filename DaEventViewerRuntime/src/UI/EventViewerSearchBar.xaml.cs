using System.Windows;

namespace DaEventViewerRuntime.UI
{
    /// <summary>
    /// Interaction logic for EventViewerSearchBar.xaml
    /// </summary>
    public partial class EventViewerSearchBar
    {
        public EventViewerSearchBar()
        {
            InitializeComponent();
        }

        #region EventViewerOptions local bindable properties

        public bool SearchApplied
        {
            get => (bool) GetValue(SearchAppliedProperty);
            set => SetValue(SearchAppliedProperty, value);
        }

        public static readonly DependencyProperty SearchAppliedProperty = DependencyProperty.Register(
            "SearchApplied", typeof(bool), typeof(EventViewerSearchBar), new PropertyMetadata(false));

        /// <summary>
        /// This may be null. Both click handlers then only update the UI state.
        /// </summary>
        public IFilter IFilter
        {
            get => (IFilter) GetValue(IFilterProperty);
            set => SetValue(IFilterProperty, value);
        }

        public static readonly DependencyProperty IFilterProperty = DependencyProperty.Register(
            "IFilter", typeof(IFilter), typeof(EventViewerSearchBar));

        #endregion EventViewerOptions local bindable properties
        
        /// <summary>
        /// Event Viewer search bar filter click. Applies the search text as filter
        /// </summary>
        /// <param name="sender">Sender of the click</param>
        /// <param name="e">Routed event</param>
        private void EventViewerSearchBar_Filter_Click(object sender, RoutedEventArgs e)
        {
            // The flag is set even when no filter is bound, so the Clear button is enabled
            // regardless.
            SearchApplied = true;
            
            // Notify the service of our selection
            IFilter?.ApplyFilter(SearchBarText.Text);
        }

        /// <summary>
        /// Event Viewer search bar clear filter click. Clears the filter and the search text
        /// </summary>
        /// <param name="sender">Sender of the click</param>
        /// <param name="e">Routed event</param>
        private void EventViewerSearchBar_Clear_Filter_Click(object sender, RoutedEventArgs e)
        {
            // The filter is cleared before the text box is emptied. The filter never sees the old
            // text after Clear.
            SearchApplied = false;
            // Notify the service of our selection
            IFilter?.Clear();
            SearchBarText.Text = string.Empty;
        }

    }
}
