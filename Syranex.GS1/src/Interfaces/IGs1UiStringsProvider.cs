using System.Globalization;

namespace Syranex.GS1.Interfaces
{
    /// <summary>
    /// Provides localized UI strings for GS1 validation messages
    /// </summary>
    public interface IGs1UiStringsProvider
    {
        /// <summary>
        /// Gets a localized string for UI display
        /// </summary>
        /// <param name="key">The message key identifier</param>
        /// <param name="culture">The culture for localization</param>
        /// <returns>Localized string</returns>
        string GetTranslation(string key, CultureInfo culture);
        /// <summary>
        /// Same lookup as GetTranslation, but the culture is given by its CLDR name instead of a
        /// CultureInfo, so callers holding only a culture string need not construct one.
        /// </summary>
        string GetTranslationByCultureName(string key, string cultureName);
    }
}
