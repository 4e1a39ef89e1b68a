using TORVOVO.Presentation;

namespace TORVOVO.Bootstrapper.UI.Models
{
    /// <summary>
    /// The Customize page: bitness, destination folder, shortcuts and app store. The main window
    /// copies the values back to the bootstrapper model when the page is applied.
    /// </summary>
    public class SettingsModel : ViewModelBase
    {
        private bool _is64Bit;
        private bool _is32Bit;
        private string _installDir;
        private bool _allowChangeInstallationType;

        /// <summary>
        /// Choosing the bitness moves a destination folder that is still the default to the
        /// default folder of that bitness.
        /// </summary>
        public bool Is64Bit
        {
            get => _is64Bit;
            set
            {
                if (value && InstallDir == Default32BitInstallDir && Default64BitInstallDir != null)
                    InstallDir = Default64BitInstallDir;
                _is64Bit = value;
                OnPropertyChanged(nameof(Is64Bit));
            }
        }

        public bool Is32Bit
        {
            get => _is32Bit;
            set
            {
                if (value && InstallDir == Default64BitInstallDir && Default32BitInstallDir != null)
                    InstallDir = Default32BitInstallDir;
                _is32Bit = value;
                OnPropertyChanged(nameof(Is32Bit));
            }
        }

        public string InstallDir
        {
            get => _installDir;
            set
            {
                _installDir = value;
                OnPropertyChanged(nameof(InstallDir));
            }
        }

        public string LanguageName { get; set; }

        public bool ShortcutDesktop { get; set; }

        public bool ShortcutStartMenu { get; set; }

        public bool AllowAppStore { get; set; }

        public bool CanSelect64Bit { get; set; }

        /// <summary>Whether the bitness may be changed (after the user confirms the warning).</summary>
        public bool AllowChangeInstallationType
        {
            get => _allowChangeInstallationType;
            set
            {
                _allowChangeInstallationType = value;
                OnPropertyChanged(nameof(AllowChangeInstallationType));
            }
        }

        public string Default32BitInstallDir { get; set; }

        public string Default64BitInstallDir { get; set; }
    }
}
