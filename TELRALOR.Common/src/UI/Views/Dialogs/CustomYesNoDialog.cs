// Written for the build (the dialog's XAML is not in the code): the title and question of its
// IYesNoDataContext data context; Yes closes it with true, No with false.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace TELRALOR.Common.UI.Views.Dialogs
{
    public class CustomYesNoDialog : Window
    {
        public CustomYesNoDialog()
        {
            Width = 400;
            Height = 200;
            SetBinding(TitleProperty, new Binding("DialogTitle"));

            var body = new TextBlock { Margin = new Thickness(16), TextWrapping = TextWrapping.Wrap };
            body.SetBinding(TextBlock.TextProperty, new Binding("BodyText"));

            var yes = new Button { Content = "Yes", IsDefault = true, Width = 80, Margin = new Thickness(8) };
            yes.Click += (sender, e) => DialogResult = true;
            var no = new Button { Content = "No", IsCancel = true, Width = 80, Margin = new Thickness(8) };
            no.Click += (sender, e) => DialogResult = false;

            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(yes);
            buttons.Children.Add(no);

            var panel = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(buttons);
            panel.Children.Add(body);
            Content = panel;
        }
    }
}
