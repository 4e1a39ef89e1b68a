/*
 * Code-behind for the About dialog content; it exposes its hosting dialog so the view model's
 * close command can end it, and it treats its DataContext as the view model.
 */
using System.Windows.Controls;

namespace TORVOVO.DataPipeline.App
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView : UserControl, Presentation.IModalDialogContent, Presentation.IView
    {
        public AboutView()
        {
            InitializeComponent();
        }

        #region IModalDialogContent Members

        /// <summary>
        /// Set from outside to the dialog that hosts this content; AboutViewModel.CloseWindow reads
        /// it to set the result and close that dialog.
        /// </summary>
        public Presentation.IModalDialog Dialog
        {
            get;
            set;
        }

        #endregion IModalDialogContent Members

        public AboutViewModel ViewModel
        {
            // The 'as' cast returns null when DataContext holds anything other than an
            // AboutViewModel.
            get { return DataContext as AboutViewModel; }
            set { DataContext = value; }
        }
    }
}
