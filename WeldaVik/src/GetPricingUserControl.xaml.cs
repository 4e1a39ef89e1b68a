/*
 * WPF dialog content: the constructor loads the XAML layout and gives ContactsList a new
 * CustomerServiceContacts view model, and CloseDialog raises Closed so the hosting dialog can
 * close.
 */
using TORVOVO.Common;
using TORVOVO.Presentation;
using System;
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.Shell
{
    /// <summary>
    /// Interaction logic for GetPricingUserControl.xaml
    /// </summary>
    public partial class GetPricingUserControl : UserControl, ICloseableDialogContent
    {
        public GetPricingUserControl()
        {
            this.InitializeComponent();
            ContactsList.ViewModel = new CustomerServiceContacts();
        }

        private void CloseDialog(object sender, RoutedEventArgs e)
        {
            // With no subscribers Closed is null, and invoking it would throw
            // NullReferenceException.
            if (this.Closed != null)
            {
                this.Closed(this, new CloseableDialogContentEventArgs());
            }
        }

        public event EventHandler<CloseableDialogContentEventArgs> Closed;
    }
}
