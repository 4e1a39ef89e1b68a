// Written for the build: the open and save file dialogs that this assembly shows through
// IUserInteractionService.Show. The service puts the content in a modal host window; once that
// window is up, the dialog runs as the system file dialog owned by it and closes the host with
// its result, so Show returns true only when the user picked a file.
using System.Collections.Generic;
using System.Windows;
using Microsoft.Win32;
using TORVOVO.Core.Services;

namespace TORVOVO.Common.Components
{
    public abstract class FileDialogViewModel : IHostableContent
    {
        private IModalContentHost _host;

        protected FileDialogViewModel(string filter, string defaultExtension)
        {
            Filter = filter;
            DefaultExtension = defaultExtension;
            FileNames = new string[0];
        }

        public string Filter { get; set; }

        public string DefaultExtension { get; set; }

        public string InitialDirectory { get; set; }

        public string FileName { get; set; }

        public IEnumerable<string> FileNames { get; protected set; }

        public IModalContentHost Host
        {
            get { return _host; }
            set
            {
                _host = value;
                var window = value as Window;
                if (window != null)
                {
                    window.Loaded += OnHostLoaded;
                }
            }
        }

        protected abstract FileDialog CreateDialog();

        private void OnHostLoaded(object sender, RoutedEventArgs e)
        {
            var window = (Window)sender;
            window.Loaded -= OnHostLoaded;

            FileDialog dialog = CreateDialog();
            dialog.Filter = Filter;
            dialog.DefaultExt = DefaultExtension;
            dialog.InitialDirectory = InitialDirectory;
            dialog.FileName = FileName;

            bool result = dialog.ShowDialog(window) == true;
            if (result)
            {
                FileName = dialog.FileName;
                FileNames = dialog.FileNames;
            }
            window.DialogResult = result;
        }
    }

    public class OpenFileDialogViewModel : FileDialogViewModel
    {
        public OpenFileDialogViewModel(string filter, string defaultExtension = null)
            : base(filter, defaultExtension)
        {
        }

        public bool Multiselect { get; set; }

        protected override FileDialog CreateDialog()
        {
            return new OpenFileDialog { Multiselect = Multiselect, CheckFileExists = true };
        }
    }

    public class SaveFileDialogViewModel : FileDialogViewModel
    {
        public SaveFileDialogViewModel(string filter, string defaultExtension = null)
            : base(filter, defaultExtension)
        {
        }

        protected override FileDialog CreateDialog()
        {
            return new SaveFileDialog { OverwritePrompt = true };
        }
    }
}
