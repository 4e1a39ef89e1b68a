/*
 * A dialog body offering three choices: Close, Cancel and Save. Each click handler first stores
 * the matching CloseJobDialogResult in Result and then raises Closed, so a listener on Closed can
 * already read the choice. Close reports IsCompleted true, Cancel reports false, and Save passes
 * default event args.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TORVOVO.Common;
using TORVOVO.Presentation;

namespace TORVOVO.BatchPrint.App
{
	/// <summary>
    /// Interaction logic for CloseJobUserControl.xaml
    /// </summary>
    public partial class CloseJobUserControl : UserControl, ICloseableDialogContent
    {
        public event EventHandler<CloseableDialogContentEventArgs> Closed;

        /// <summary>
        /// Null until one of the buttons is clicked. Afterwards it keeps the last choice.
        /// </summary>
        public CloseJobDialogResult? Result { get; set; }

        public CloseJobUserControl()
        {
            this.InitializeComponent();
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            this.Result = CloseJobDialogResult.Exit;
            // The null-conditional invoke means a click with no subscriber only sets Result.
            this.Closed?.Invoke(this, new CloseableDialogContentEventArgs
            {
                IsCompleted = true
            });
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            this.Result = CloseJobDialogResult.Cancel;
            this.Closed?.Invoke(this, new CloseableDialogContentEventArgs
            {
                IsCompleted = false
            });
        }

        private void SaveClick(object sender, RoutedEventArgs e)
        {
            this.Result = CloseJobDialogResult.Save;
            // Uses default-constructed args, so IsCompleted keeps whatever default
            // CloseableDialogContentEventArgs gives it.
            this.Closed?.Invoke(this, new CloseableDialogContentEventArgs());
        }
    }
}
