/*
 * Lets the user choose between a local drive and the cloud as the file location. The control
 * builds its own view model and makes it the DataContext. Each click handler sets the two location
 * flags to opposite values, then notifies the view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.Common.Components
{

    public partial class CloudAndLocalFileSelector : UserControl
    {
        public CloudAndLocalFileSelector()
        {
            InitializeComponent();
            ViewModel = new CloudAndLocalFilesControlViewModel(true);
            DataContext = ViewModel;
        }

        public CloudAndLocalFilesControlViewModel ViewModel { get; private set; }

        private void LocalDriveOnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.IsLocalDrive = true;
            ViewModel.IsCloud = false;
            // Both flags are set before the notification, so the view model sees the final pair
            // rather than a half-updated state.
            ViewModel.OnFileLocationChanged();
        }

        private void CloudDriveOnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.IsCloud = true;
            ViewModel.IsLocalDrive = false;
            ViewModel.OnFileLocationChanged();
        }
    }
}
