/*
 * Hosts the main application view. It forwards help and home commands to the AppViewModel held in
 * its DataContext, and keeps the shared MessageBox DPI scale in step with this control. It also
 * refreshes the dashboard when the channel selection is cleared, and acts as the IAppNavigation
 * target that shows or hides an inline error overlay.
 */
using DaEventViewerRuntime.UI;
using TORVOVO.DataPipeline.App.Channels;
using System.Windows.Controls;
using System.Windows.Input;

namespace TORVOVO.DataPipeline.App
{

    public partial class AppView : UserControl, IAppNavigation
    {
        /// <summary>
        /// Reads through an "as" cast, so it is null whenever the DataContext is unset or of
        /// another type; the command handlers check for that before use.
        /// </summary>
        public AppViewModel ViewModel
        {
            get { return DataContext as AppViewModel; }
            set { DataContext = value; }
        }

        public AppView()
        {
            InitializeComponent();
            // Sets the scale once at construction; OnDpiChanged keeps it current afterwards.
            MessageBox.CurrentDpiScale = System.Windows.Media.VisualTreeHelper.GetDpi(this);
        }

        protected override void OnDpiChanged(System.Windows.DpiScale oldDpi, System.Windows.DpiScale newDpi)
        {
            MessageBox.CurrentDpiScale = newDpi;
        }

        private void OnHelpExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (ViewModel == null)
                return;

            ViewModel.ShowHelp("/Topics/Introduction.htm");
        }

        private void OnBrowseHomeExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (ViewModel == null)
                return;
            ViewModel.CloseApp();
        }

        private async void ChannelListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // No added items means the selection became empty, and that is what triggers a
            // dashboard refresh.
            if (e.AddedItems.Count == 0)
                await ViewModel.DashboardViewModel.RefreshAsync();
        }

        void IAppNavigation.ShowErrorMessage(string title, string details)
        {
            this.ErrorMessageOverlay.Visibility = System.Windows.Visibility.Visible;
            this.ErrorMessageTitle.Text = title;
            this.ErrorMessageDetails.Text = details;
        }

        void IAppNavigation.CloseErrorMessage()
        {
            this.ErrorMessageOverlay.Visibility = System.Windows.Visibility.Collapsed;
        }
    }
}
