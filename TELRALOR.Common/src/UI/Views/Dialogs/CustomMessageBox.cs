// Written for the build (the dialog's XAML is not in the code): the header and message of its
// IMessageContext data context, with an OK button.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TELRALOR.Common.Interfaces.UI;

namespace TELRALOR.Common.UI.Views.Dialogs
{
    public class CustomMessageBox : Window
    {
        public CustomMessageBox()
        {
            Width = 400;
            Height = 200;
            SetBinding(TitleProperty, new Binding(nameof(IMessageContext.MessageBoxHeader)));

            var message = new TextBlock { Margin = new Thickness(16), TextWrapping = TextWrapping.Wrap };
            message.SetBinding(TextBlock.TextProperty, new Binding(nameof(IMessageContext.MessageBoxMessage)));

            var ok = new Button { Content = "OK", IsDefault = true, IsCancel = true, Width = 80, Margin = new Thickness(16), HorizontalAlignment = HorizontalAlignment.Right };
            ok.Click += (sender, e) => Close();

            var panel = new DockPanel();
            DockPanel.SetDock(ok, Dock.Bottom);
            panel.Children.Add(ok);
            panel.Children.Add(message);
            Content = panel;
        }
    }
}
