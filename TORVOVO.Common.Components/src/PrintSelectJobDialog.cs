// Written for the build: the dialog in which the print page's "send to saved job" lets the user pick
// one of the saved batch print jobs (FileMetadataManager.JobMetadataList); the pick is SelectedJob,
// and OK closes the host with a true result.
using System.Windows;
using System.Windows.Controls;
using TORVOVO.Core;

namespace TORVOVO.Common.Components
{
    public class SelectJobDialog : HostableControl
    {
        private readonly ListBox _jobs;
        private readonly Button _okButton;

        public SelectJobDialog(FileMetadataManager fileManager)
        {
            _jobs = new ListBox { ItemsSource = fileManager.JobMetadataList, DisplayMemberPath = nameof(JobMetadata.FileName), MinHeight = 200, MinWidth = 320 };
            _okButton = new Button { Content = "OK", IsDefault = true, IsEnabled = false, MinWidth = 75, Margin = new Thickness(0, 0, 8, 0) };
            var cancelButton = new Button { Content = "Cancel", IsCancel = true, MinWidth = 75 };

            _jobs.SelectionChanged += (s, e) => _okButton.IsEnabled = _jobs.SelectedItem != null;
            _jobs.MouseDoubleClick += (s, e) => { if (_jobs.SelectedItem != null) Close(true); };
            _okButton.Click += (s, e) => Close(true);
            cancelButton.Click += (s, e) => Close(false);

            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 10, 0, 0) };
            buttons.Children.Add(_okButton);
            buttons.Children.Add(cancelButton);
            var panel = new DockPanel { Margin = new Thickness(10) };
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(buttons);
            panel.Children.Add(_jobs);
            Content = panel;
        }

        public JobMetadata SelectedJob => _jobs.SelectedItem as JobMetadata;

        private void Close(bool result)
        {
            if (Host != null)
                Host.DialogResult = result;
        }
    }
}
