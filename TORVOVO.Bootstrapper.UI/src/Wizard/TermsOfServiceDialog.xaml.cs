/*
 * Window code-behind that shows a document viewer and closes itself through an event handler.
 */
using System;
using System.Windows;

namespace TORVOVO.Bootstrapper.UI.Wizard
{
    /// <summary>
    /// Interaction logic for TermsOfServiceDialog.xaml
    /// </summary>
    public partial class TermsOfServiceDialog : Window
    {
        public TermsOfServiceDialog()
        {
            InitializeComponent();
        }

        private void CloseDialog(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            // The document is detached from the viewer before the base closing logic runs.
            LicenseDocumentViewer.Document = null;
            base.OnClosed(e);
        }
    }
}
