/*
 * Holds one stored row of user settings; SelectedCulture and LanguageCodes are kept out of the
 * database mapping.
 */
using TELRALOR.Common.Interfaces.Data;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;
using System.Linq;

namespace TELRALOR.Common.Data
{
    public class Settings : ISettings
    {
        public long ID { get; set; }
        public bool IsPrinterHistoryHidden { get; set; }
        public string SelectedUnits { get; set; }
        public string SelectedLanguageCode { get; set; }

        private CultureInfo _selectedCulture = CultureInfo.InvariantCulture;

        [NotMapped]
        public CultureInfo SelectedCulture
        {
            // Caches the culture: a null SelectedLanguageCode keeps the cached one, invariant at
            // first, while a code differing from its name builds and stores a new CultureInfo
            // once, e.g. "fr-FR".
            get => _selectedCulture.Name == ( SelectedLanguageCode ?? _selectedCulture.Name ) ? _selectedCulture : _selectedCulture = new CultureInfo( SelectedLanguageCode );
        }

        [NotMapped]
        public IEnumerable<string> LanguageCodes { get; set; } = Enumerable.Empty<string>();
    }
}
