// Written for the build: the state of the cloud / local drive switch above the open-file page
// (CloudAndLocalFileSelector), which tells the open page when the user changes location.
using System;

namespace TORVOVO.Common.Components
{
    public class CloudAndLocalFilesControlViewModel : ViewModelBase
    {
        private bool _isLocalDrive;
        private bool _isCloud;

        public CloudAndLocalFilesControlViewModel(bool isLocalDrive)
        {
            _isLocalDrive = isLocalDrive;
            _isCloud = !isLocalDrive;
        }

        public event EventHandler FileLocationChanged;

        public bool IsLocalDrive
        {
            get { return _isLocalDrive; }
            set
            {
                _isLocalDrive = value;
                RaisePropertyChanged(nameof(IsLocalDrive));
            }
        }

        public bool IsCloud
        {
            get { return _isCloud; }
            set
            {
                _isCloud = value;
                RaisePropertyChanged(nameof(IsCloud));
            }
        }

        public void OnFileLocationChanged()
        {
            FileLocationChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
