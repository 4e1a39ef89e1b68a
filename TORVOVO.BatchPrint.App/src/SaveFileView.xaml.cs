// Written for the build: the menu's save page. Its category list is filled from the app's file
// metadata; a site or an area chosen narrows the areas or the equipment offered.
using System.Windows.Controls;
using TORVOVO.Common.Components;
using TORVOVO.Core;

namespace TORVOVO.BatchPrint.App
{
    public partial class SaveFileView : UserControl
    {
        public SaveFileView()
        {
            InitializeComponent();
            CategoryJobs.Initialize(BWServiceLocator.Current.GetInstance<FileMetadataManager>());
        }

        private SaveFileViewModel ViewModel => DataContext as SaveFileViewModel;

        private void OnSiteChanged(object sender, SelectionChangedEventArgs e) => ViewModel?.SiteChangedCommand.Execute(((ComboBox)sender).SelectedItem);

        private void OnAreaChanged(object sender, SelectionChangedEventArgs e) => ViewModel?.AreaChangedCommand.Execute(((ComboBox)sender).SelectedItem);
    }
}
