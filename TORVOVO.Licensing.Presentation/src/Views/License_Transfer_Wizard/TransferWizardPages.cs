using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace TORVOVO.Licensing.Presentation.Views.License_Transfer_Wizard
{
    // The pages of the licence transfer dialog, built in code: each shows its view model's text
    // and commands (see LicenseTransferDialogViewModel).

    /// <summary>The licensed computer's page (LicenseSelectionViewModel): the transfer file to move the licence into.</summary>
    public class SelectLicensePage : UserControl
    {
        public SelectLicensePage()
        {
            Content = PageBuilder.Panel(
                PageBuilder.Text(Properties.Resources.LicenseDialog_Steps_LicensedState_Header),
                PageBuilder.Bound(new TextBlock { TextWrapping = TextWrapping.Wrap }, TextBlock.TextProperty, "License.ApplicationTitle"),
                PageBuilder.Bound(new TextBox(), TextBox.TextProperty, "ContainerPath"),
                PageBuilder.CommandButton(Properties.Resources.LicenseDialog_Steps_LicensedState_TransferCommandCaption, "TransferCommand"),
                PageBuilder.Bound(new TextBlock { TextWrapping = TextWrapping.Wrap }, TextBlock.TextProperty, "ExportViewModel.Message"));
        }
    }

    /// <summary>The page of the computer without the licence (StartDataTransferViewModel): create the transfer file, then complete from it.</summary>
    public class StartTransferDataPage : UserControl
    {
        public StartTransferDataPage()
        {
            Content = PageBuilder.Panel(
                PageBuilder.Text(Properties.Resources.LicenseDialog_Steps_NotLicensedState_Header),
                PageBuilder.Text(Properties.Resources.LicenseDialog_Steps_NotLicensedState_SubHeader),
                PageBuilder.Bound(new TextBox(), TextBox.TextProperty, "ContainerPath"),
                PageBuilder.CommandButton(Properties.Resources.LicenseDialog_Steps_NotLicensedState_StartCommandCaption, "StartCommand"),
                PageBuilder.CommandButton(Properties.Resources.LicenseDialog_Steps_NotLicensedState_CompleteCommandCaption, "CompleteCommand"),
                PageBuilder.Bound(new TextBlock { TextWrapping = TextWrapping.Wrap }, TextBlock.TextProperty, "Message"),
                PageBuilder.Bound(new TextBlock { TextWrapping = TextWrapping.Wrap }, TextBlock.TextProperty, "ImportViewModel.Message"));
        }
    }

    /// <summary>The progress of one transfer step: its state and message.</summary>
    public class TransferDataPage : UserControl
    {
        public TransferDataPage(TransferProgressViewModel transferProgress)
        {
            DataContext = transferProgress;
            Content = PageBuilder.Panel(
                PageBuilder.Bound(new TextBlock(), TextBlock.TextProperty, "TransferState"),
                PageBuilder.Bound(new TextBlock { TextWrapping = TextWrapping.Wrap }, TextBlock.TextProperty, "Message"));
        }
    }

    internal static class PageBuilder
    {
        public static StackPanel Panel(params UIElement[] children)
        {
            var panel = new StackPanel();
            foreach (var child in children)
            {
                if (child is FrameworkElement element) element.Margin = new Thickness(0, 0, 0, 6);
                panel.Children.Add(child);
            }
            return panel;
        }

        public static TextBlock Text(string text) => new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap };

        public static T Bound<T>(T element, DependencyProperty property, string path) where T : FrameworkElement
        {
            element.SetBinding(property, new Binding(path));
            return element;
        }

        public static Button CommandButton(string caption, string commandPath) =>
            Bound(new Button { Content = caption, HorizontalAlignment = HorizontalAlignment.Left }, Button.CommandProperty, commandPath);
    }
}
