// Written for the build: the folder browser that BrowseDirectoryControl shows through
// IUserInteractionService.Show. As with FileDialogViewModel, once the modal host window is up the
// system folder dialog runs owned by it and closes the host with its result, so Show returns true
// only when the user picked a folder.
using System.Windows;
using System.Windows.Interop;
using TORVOVO.Core.Services;

namespace TORVOVO.Common.Components
{
    public class FolderBrowserDialogViewModel : IHostableContent
    {
        private IModalContentHost _host;

        public string SelectedPath { get; set; }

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

        private void OnHostLoaded(object sender, RoutedEventArgs e)
        {
            var window = (Window)sender;
            window.Loaded -= OnHostLoaded;

            var owner = new System.Windows.Forms.NativeWindow();
            owner.AssignHandle(new WindowInteropHelper(window).Handle);
            try
            {
                using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = SelectedPath ?? string.Empty })
                {
                    bool result = dialog.ShowDialog(owner) == System.Windows.Forms.DialogResult.OK;
                    if (result)
                    {
                        SelectedPath = dialog.SelectedPath;
                    }
                    window.DialogResult = result;
                }
            }
            finally
            {
                owner.ReleaseHandle();
            }
        }
    }
}
