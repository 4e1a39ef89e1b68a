// Written for the build (the dialog's XAML is not in the code): a window showing the waiting
// message of its IWaiting data context.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TELRALOR.Common.Interfaces.UI;

namespace TELRALOR.Common.UI.Views.Dialogs
{
    public class WaitingDialog : Window
    {
        /// <summary>
        /// True once the window has started to close.
        /// </summary>
        public bool IsClosing { get; private set; }

        public WaitingDialog()
        {
            var message = new TextBlock { Margin = new Thickness(24) };
            message.SetBinding(TextBlock.TextProperty, new Binding(nameof(IWaiting.WaitingMessage)));
            Content = message;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            IsClosing = !e.Cancel;
        }
    }
}
