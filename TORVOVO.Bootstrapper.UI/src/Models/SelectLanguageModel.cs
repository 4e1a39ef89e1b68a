using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TORVOVO.Presentation;

namespace TORVOVO.Bootstrapper.UI.Models
{
    /// <summary>
    /// Start screen of a new install: the installer's language and the user's country.
    /// </summary>
    public class SelectLanguageModel : ViewModelBase
    {
        private string _selectedLanguage;
        private CountryName _selectedCountry;

        /// <summary>
        /// With no country chosen yet, the country of the machine's region is proposed.
        /// </summary>
        public SelectLanguageModel(string selectedLanguage, CountryName selectedCountry)
        {
            _selectedLanguage = selectedLanguage;
            _selectedCountry = selectedCountry ?? Countries.FirstOrDefault(c => c.IsoCode == RegionInfo.CurrentRegion.TwoLetterISORegionName);
        }

        public IReadOnlyList<LanguageModel> Languages => LanguageModel.SupportedLanguages;

        public List<CountryName> Countries => CultureHelper.CountryNames;

        public bool HasAdminPermissions { get; set; }

        public string SelectedLanguage
        {
            get => _selectedLanguage;
            set
            {
                _selectedLanguage = value;
                OnPropertyChanged(nameof(SelectedLanguage));
            }
        }

        public CountryName SelectedCountry
        {
            get => _selectedCountry;
            set
            {
                _selectedCountry = value;
                OnPropertyChanged(nameof(SelectedCountry));
            }
        }
    }
}
