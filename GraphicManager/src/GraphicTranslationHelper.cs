using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;

namespace GraphicManager
{
    /// <summary>
    /// Holds the resource strings for one culture as a key-to-text map; setting a different culture
    /// reloads the map.
    /// </summary>
    public class GraphicTranslationHelper
    {
        private readonly Dictionary<string, string> _translatedStrings = new Dictionary<string, string>();

        private CultureInfo _culture;
        public CultureInfo CurrentCulture
        {
            get
            {
                return _culture;
            }
            set
            {
                // Equal cultures skip the reload, so setting the same culture again costs nothing.
                if (Equals(_culture, value))
                {
                    return;
                }
                _culture = value;
                GetResourceStrings();
            }
        }

        internal GraphicTranslationHelper(CultureInfo cultureInfo = null)
        {
            // Going through the property setter loads the strings for the first culture.
            CurrentCulture = cultureInfo ?? CultureInfo.CurrentUICulture;
        }

        /// <summary>
        /// Performs a translation lookup. If nothing was found it will simply return the original input.
        /// </summary>
        /// <param name="translationNeeded">The word that should be translated.</param>
        public string TranslateString(string translationNeeded)
        {
            // Null and empty input both give an empty string, never null.
            if (translationNeeded == null || string.IsNullOrEmpty(translationNeeded))
            {
                return string.Empty;
            }

            string resXReturnMsg;
            // Get the translations from the resource file and return it or the original input.
            return _translatedStrings.TryGetValue(translationNeeded, out resXReturnMsg)
                ? resXReturnMsg
                : translationNeeded;
        }

        /// <summary>
        /// Lookup a keyword in the currently selected set of translations.
        /// </summary>
        /// <param name="keyword">The keyword that should be looked up.</param>
        /// <returns>The original language keyword or empty string if not found.</returns>
        public string GetTranslatedKeyword(string keyword)
        {
            if (keyword == null || string.IsNullOrEmpty(keyword))
            {
                return string.Empty;
            }

            var originalKeyword = string.Empty;

            // Compares case-insensitively using the current culture's ToLower. There is no early
            // exit, so when several keys share a translation the last one enumerated wins, and
            // that order is unspecified.
            foreach (var translatedKeyword in _translatedStrings)
            {
                if (translatedKeyword.Value.ToLower().Equals(keyword.ToLower()))
                {
                    originalKeyword = translatedKeyword.Key;
                }
            }

            return originalKeyword;
        }

        /// <summary>
        /// Clears the map before refilling it, so keys from the previous culture do not linger.
        /// Resources are merged through parent cultures, falling back to the neutral set. A missing
        /// base resource throws MissingManifestResourceException.
        /// </summary>
        private void GetResourceStrings()
        {
            var resourceManager =
                new ResourceManager("GraphicManager.Translations.Resources", typeof(GraphicTranslationHelper).Assembly);

            // Get all the strings within the Keywords resource class.
            var keywordSet = resourceManager
                .GetResourceSet(CurrentCulture, true, true)
                .OfType<DictionaryEntry>()
                .Select((item, i) => new { item.Key, item.Value });

            // Add would throw on a duplicate key if the map were not cleared first.
            _translatedStrings.Clear();

            foreach (var item in keywordSet)
            {
                _translatedStrings.Add(item.Key.ToString(), item.Value.ToString());
            }
        }
    }
}
