// Written for the build: the open and save file dialogs that this assembly shows through
// IUserInteractionService.Show (see HostedDialogViewModel), so Show returns true only when the user
// picked a file.
using System.Collections.Generic;
using System.Windows;
using Microsoft.Win32;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// A new dialog is created and filled from these properties on every Show. FileName and
    /// FileNames change only when the user confirms, so a cancel keeps the earlier values.
    /// </summary>
    public abstract class FileDialogViewModel : HostedDialogViewModel
    {
        protected FileDialogViewModel(string filter, string defaultExtension)
        {
            Filter = filter;
            DefaultExtension = defaultExtension;
            // Starts empty rather than null.
            FileNames = new string[0];
        }

        public string Filter { get; set; }

        public string DefaultExtension { get; set; }

        public string InitialDirectory { get; set; }

        public string FileName { get; set; }

        public IEnumerable<string> FileNames { get; protected set; }

        protected abstract FileDialog CreateDialog();

        protected override bool ShowDialog(Window window)
        {
            FileDialog dialog = CreateDialog();
            dialog.Filter = Filter;
            dialog.DefaultExt = DefaultExtension;
            dialog.InitialDirectory = InitialDirectory;
            dialog.FileName = FileName;

            // ShowDialog returns a nullable bool; both null and false count as cancel.
            bool result = dialog.ShowDialog(window) == true;
            if (result)
            {
                FileName = dialog.FileName;
                FileNames = dialog.FileNames;
            }
            return result;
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
            // With CheckFileExists set, the dialog won't accept the name of a file that doesn't
            // exist.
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
            // The user is asked to confirm before an existing file is picked.
            return new SaveFileDialog { OverwritePrompt = true };
        }
    }
}
