// Written for the build: one row of the Manage Files grid (a label file's metadata with its row state).
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using TORVOVO.Common.Components;
using TORVOVO.ShellAppCommunication.AddInView;

namespace TORVOVO.ManageFiles.App
{
    /// <summary>
    /// A label file as the Manage Files lists show it: its metadata, its application icon, the
    /// printer's display name, the row's check, selection and drag state, and the cloud lock.
    /// </summary>
    public class LabelFileEntry : INotifyPropertyChanged
    {
        private IFileMetadata _fileMetadata;
        // These two are held as object and Delegate so that the entry's type loads where WPF is absent (its sort runs under Mono).
        private object _appIcon;
        private Delegate _moveToCategoryAction;
        private string _prettyPrinterName;
        private bool _isChecked;
        private bool _isSelected;
        private bool _holdDrag;
        private bool _isLocked;
        private string _lockedBy;

        public event PropertyChangedEventHandler PropertyChanged;

        public IFileMetadata FileMetadata
        {
            get { return _fileMetadata; }
            set { SetField(ref _fileMetadata, value); }
        }

        public ImageSource AppIcon
        {
            get { return (ImageSource)_appIcon; }
            set { SetField(ref _appIcon, value, nameof(AppIcon)); }
        }

        public string PrettyPrinterName
        {
            get { return _prettyPrinterName; }
            set { SetField(ref _prettyPrinterName, value); }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set { SetField(ref _isChecked, value); }
        }

        /// <summary>
        /// While HoldDrag is set, writes are dropped, but the change is still raised so bound
        /// controls revert to the kept value.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (HoldDrag)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                    return;
                }

                SetField(ref _isSelected, value);
            }
        }

        /// <summary>Freezes IsSelected while the held selection is dragged.</summary>
        public bool HoldDrag
        {
            get { return _holdDrag; }
            set { SetField(ref _holdDrag, value); }
        }

        /// <summary>A cloud label that someone holds the lock of.</summary>
        public bool IsLocked
        {
            get { return _isLocked; }
            set { SetField(ref _isLocked, value); }
        }

        public string LockedBy
        {
            get { return _lockedBy; }
            set { SetField(ref _lockedBy, value); }
        }

        /// <summary>Moves the entry to the category the arguments name (set by ManageFilesModel).</summary>
        public Action<object, MoveCategoryEventArgs> MoveToCategoryAction
        {
            get { return (Action<object, MoveCategoryEventArgs>)_moveToCategoryAction; }
            set { _moveToCategoryAction = value; }
        }

        /// <summary>
        /// True when the application that saved the file has it open now (asked through the host's
        /// file service of that application).
        /// </summary>
        public bool IsOpen()
        {
            var host = ManageFilesApp.Current?.Host;
            if (host == null || FileMetadata == null || string.IsNullOrEmpty(FileMetadata.Application))
            {
                return false;
            }

            var fileService = host.GetApplicationService(FileMetadata.Application, nameof(IApplicationFileService)) as IApplicationFileService;
            return fileService != null && fileService.IsFileOpened(FileMetadata.FilePath);
        }

        private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
