// Stand-in for Microsoft.WindowsAPICodePack.Dialogs (the Windows API Code Pack's common file dialogs):
// only the members that TORVOVO.Common.Components and TORVOVO.DataPipeline.App call. The dialogs are shown through the Windows Forms file and
// folder dialogs; the chosen path comes back in FileName.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2
    }

    public class CommonFileDialogFilter
    {
        public CommonFileDialogFilter(string displayName, string extensionList)
        {
            DisplayName = displayName;
            ExtensionList = extensionList;
        }

        public string DisplayName { get; set; }

        public string ExtensionList { get; }
    }

    public abstract class CommonFileDialog : IDisposable
    {
        protected CommonFileDialog()
        {
            Filters = new Collection<CommonFileDialogFilter>();
        }

        public string Title { get; set; }
        public string FileName { get; protected set; }
        public string InitialDirectory { get; set; }
        public string DefaultFileName { get; set; }
        public bool AddToMostRecentlyUsedList { get; set; }
        public bool AllowNonFileSystemItems { get; set; }
        public bool EnsureFileExists { get; set; }
        public bool EnsurePathExists { get; set; }
        public bool EnsureReadOnly { get; set; }
        public bool EnsureValidNames { get; set; }
        public bool ShowPlacesList { get; set; }
        public Collection<CommonFileDialogFilter> Filters { get; }

        public CommonFileDialogResult ShowDialog()
        {
            return ShowDialog(IntPtr.Zero);
        }

        public CommonFileDialogResult ShowDialog(IntPtr ownerWindowHandle)
        {
            using (var owner = new OwnerWindow(ownerWindowHandle))
            {
                return Show(owner.Handle == IntPtr.Zero ? null : owner) ? CommonFileDialogResult.Ok : CommonFileDialogResult.Cancel;
            }
        }

        protected abstract bool Show(IWin32Window owner);

        protected string FilterString()
        {
            return string.Join("|", Filters.Select(f => FilterPattern.ToWinFormsFilter(f.DisplayName, f.ExtensionList)));
        }

        public void Dispose()
        {
        }
    }

    public class CommonOpenFileDialog : CommonFileDialog
    {
        public bool IsFolderPicker { get; set; }
        public bool Multiselect { get; set; }

        protected override bool Show(IWin32Window owner)
        {
            if (IsFolderPicker)
            {
                using (var dialog = new FolderBrowserDialog { Description = Title, SelectedPath = InitialDirectory ?? string.Empty })
                {
                    if (dialog.ShowDialog(owner) != DialogResult.OK)
                    {
                        return false;
                    }

                    FileName = dialog.SelectedPath;
                    return true;
                }
            }

            using (var dialog = new OpenFileDialog
            {
                Title = Title,
                InitialDirectory = InitialDirectory,
                CheckFileExists = EnsureFileExists,
                CheckPathExists = EnsurePathExists,
                Multiselect = Multiselect,
                Filter = FilterString()
            })
            {
                if (dialog.ShowDialog(owner) != DialogResult.OK)
                {
                    return false;
                }

                FileName = dialog.FileName;
                return true;
            }
        }
    }

    public class CommonSaveFileDialog : CommonFileDialog
    {
        protected override bool Show(IWin32Window owner)
        {
            using (var dialog = new SaveFileDialog
            {
                Title = Title,
                InitialDirectory = InitialDirectory,
                FileName = DefaultFileName,
                CheckPathExists = EnsurePathExists,
                Filter = FilterString()
            })
            {
                if (dialog.ShowDialog(owner) != DialogResult.OK)
                {
                    return false;
                }

                FileName = dialog.FileName;
                return true;
            }
        }
    }
}
