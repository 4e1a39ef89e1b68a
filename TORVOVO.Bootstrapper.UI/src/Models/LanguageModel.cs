using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace TORVOVO.Bootstrapper.UI.Models
{
    /// <summary>
    /// A language the bundle supports, and the list of them (the engine's SupportedLanguages).
    /// </summary>
    public class LanguageModel
    {
        private static List<LanguageModel> _supportedLanguages = new List<LanguageModel>();

        public LanguageModel(string name)
        {
            Name = name;
            DisplayName = new CultureInfo(name).NativeName;
        }

        /// <summary>Culture name, e.g. "de-DE".</summary>
        public string Name { get; }

        public string DisplayName { get; }

        public static IReadOnlyList<LanguageModel> SupportedLanguages => _supportedLanguages;

        public static void Initialize(string[] supportedLanguages)
        {
            _supportedLanguages = supportedLanguages.Where(name => !string.IsNullOrWhiteSpace(name)).Select(name => new LanguageModel(name.Trim())).ToList();
        }

        /// <summary>
        /// The supported language for a culture name: the same culture, else one of the same
        /// language (e.g. "de-AT" gives "de-DE"); null if the language is not supported.
        /// </summary>
        public static string GetNormalizedSupportedLanguage(string cultureName)
        {
            if (string.IsNullOrEmpty(cultureName))
                return null;

            var exact = _supportedLanguages.FirstOrDefault(l => string.Equals(l.Name, cultureName, StringComparison.OrdinalIgnoreCase));
            if (exact != null)
                return exact.Name;

            var language = cultureName.Split('-')[0];
            return _supportedLanguages.FirstOrDefault(l => string.Equals(l.Name.Split('-')[0], language, StringComparison.OrdinalIgnoreCase))?.Name;
        }
    }
}
