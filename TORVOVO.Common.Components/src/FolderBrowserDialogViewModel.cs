// Written for the build: the folder browser that BrowseDirectoryControl shows through
// IUserInteractionService.Show (see HostedDialogViewModel), so Show returns true only when the user
// picked a folder.
using System.Windows;
using System.Windows.Interop;

namespace TORVOVO.Common.Components
{
    public class FolderBrowserDialogViewModel : HostedDialogViewModel
    {
        public string SelectedPath { get; set; }

        protected override bool ShowDialog(Window window)
        {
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
                    return result;
                }
            }
            finally
            {
                owner.ReleaseHandle();
            }
        }
    }
}
