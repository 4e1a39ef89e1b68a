using System.Collections.Generic;
using System.Globalization;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Maps a culture to the printer's language keyword. A null culture, or any culture with no
    /// entry, gives "english".
    /// </summary>
    public static class M811JLanguageMapper
    {
        /// <summary>
        /// Keys are lower case because both lookups lower-case the culture text first. "nb" and
        /// "no" both give "norwegian". Chinese is keyed only by full name, so "zh-TW" finds
        /// "tradchinese", but "zh-HK" or a bare "zh" has no entry and falls back to "english".
        /// </summary>
        private static readonly Dictionary<string, string> _cultureToM811JLanguage =
            new Dictionary<string, string>
            {
                { "en", "english" },            // English
                { "id", "bahasaindonesian" },   // Indonesian
                { "ms", "bahasamalay" },        // Malay
                { "cs", "czech" },              // Czech
                { "da", "danish" },             // Danish
                { "de", "german" },             // German
                { "et", "estonian" },           // Estonian
                { "es", "spanish" },            // Spanish
                { "fr", "french" },             // French
                { "hr", "croatian" },           // Croatian
                { "it", "italian" },            // Italian
                { "hu", "hungarian" },          // Hungarian
                { "nl", "dutch" },              // Dutch
                { "nb", "norwegian" },          // Norwegian
                { "no", "norwegian" },          // Norwegian
                { "pl", "polish" },             // Polish
                { "pt", "portuguese" },         // Portuguese
                { "ro", "romanian" },           // Romanian
                { "sk", "slovakian" },          // Slovakian
                { "sl", "slovenian" },          // Slovenian
                { "fi", "finnish" },            // Finnish
                { "sv", "swedish" },            // Swedish
                { "vi", "vietnamese" },         // Vietnamese
                { "tr", "turkish" },            // Turkish
                { "bg", "bulgarian" },          // Bulgarian
                { "ru", "russian" },            // Russian
                { "ko", "korean" },             // Korean
                { "zh-cn", "simchinese" },      // Chinese Simplified
                { "zh-tw", "tradchinese" },     // Chinese Traditional
                { "th", "thai" },               // Thai
                { "ja", "japanese" }            // Japanese
            };

        /// <summary>
        /// The full name is tried before the two-letter code so region-specific entries win. For
        /// example, "de-AT" misses the first lookup and resolves through "de" to "german".
        /// </summary>
        public static string GetM811JLanguageCode(CultureInfo culture)
        {
            if (culture == null)
            {
                return "english";
            }

            // Try full culture name first (e.g., "zh-TW")
            if (_cultureToM811JLanguage.TryGetValue(culture.Name.ToLowerInvariant(), out string result))
            {
                return result;
            }

            // Try two-letter language code (e.g., "zh")
            if (_cultureToM811JLanguage.TryGetValue(culture.TwoLetterISOLanguageName.ToLowerInvariant(), out result))
            {
                return result;
            }

            // Default to English if no mapping found
            return "english";
        }
    }
}
