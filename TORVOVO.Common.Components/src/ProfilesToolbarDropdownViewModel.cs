// Written for the build: one entry of the profiles toolbar's drop-down (a saved profile, or the
// "no profile" entry), marked modified while the design differs from the saved profile.
using System;

namespace TORVOVO.Common.Components
{
    public class ProfilesToolbarDropdownViewModel : ViewModelBase
    {
        private string _profileName;
        private bool _isModified;

        public string ProfileName
        {
            get { return _profileName; }
            set
            {
                _profileName = value;
                RaisePropertyChanged(nameof(ProfileName));
            }
        }

        public Guid ProfileId { get; set; }

        public bool IsNoProfile { get; set; }

        public bool IsModified
        {
            get { return _isModified; }
            set
            {
                _isModified = value;
                RaisePropertyChanged(nameof(IsModified));
            }
        }
    }
}
