/*
 * User settings contract: history visibility, units, selected language code and the offered codes,
 * which SettingsRepo fills after loading.
 */
using System.Collections.Generic;
using System.Globalization;

namespace TELRALOR.Common.Interfaces.Data;

public interface ISettings
{
   #region Properties

   public bool IsPrinterHistoryHidden { get; set; }
   public string SelectedUnits { get; set; }
   public IEnumerable<string> LanguageCodes { get; set; }
   public string SelectedLanguageCode { get; set; }
   public CultureInfo SelectedCulture { get; }

   #endregion Properties
}
