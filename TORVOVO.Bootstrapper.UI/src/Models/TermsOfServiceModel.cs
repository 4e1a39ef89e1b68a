using System.Windows.Media;
using TORVOVO.Presentation;

namespace TORVOVO.Bootstrapper.UI.Models
{
    /// <summary>
    /// A terms page: the licence file shown, its acceptance, and on the product's own terms the
    /// personal-information choice and e-mail address.
    /// </summary>
    public class TermsOfServiceModel : ViewModelBase
    {
        private bool _isAccepted;
        private bool? _isPersonallyIdentifyingInfoEnabled;

        public TermsOfServiceModel(string licenseFileName, CountryName country = null)
        {
            LicenseFileName = licenseFileName;
            Country = country;
        }

        public string LicenseFileName { get; }

        public CountryName Country { get; }

        public bool HasAdminPermissions { get; set; }

        public ImageSource UacImage { get; set; }

        public bool IsLastScreen { get; set; }

        public InstallationType InstallType { get; set; }

        public bool IsAccepted
        {
            get => _isAccepted;
            set
            {
                _isAccepted = value;
                OnPropertyChanged(nameof(IsAccepted));
            }
        }

        /// <summary>Null until the user chooses either way.</summary>
        public bool? IsPersonallyIdentifyingInfoEnabled
        {
            get => _isPersonallyIdentifyingInfoEnabled;
            set
            {
                _isPersonallyIdentifyingInfoEnabled = value;
                OnPropertyChanged(nameof(IsPersonallyIdentifyingInfoEnabled));
            }
        }

        public string EmailAddress { get; set; }
    }
}
