/*
 * Looks up translated UI strings by key and culture from embedded .resources streams. A requested
 * culture is matched against a fixed list of supported cultures, and the matching satellite
 * assembly's resources are read into a dictionary. Each dictionary is cached in a static map
 * shared by all instances, keyed by culture name. When the culture is null, has no match, has no
 * usable satellite, or lacks the key, the English strings from the main assembly (cached under the
 * empty-string key) are used. The result is null if English lacks the key too.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using Syranex.GS1.Interfaces;

namespace Syranex.GS1.Services
{
    /// <summary>
    /// Provides translated UI strings from the Gs1UiStrings resource files.
    /// </summary>
    public class Gs1UiStringsProvider : IGs1UiStringsProvider
    {
        /// <summary>
        /// Satellite streams are named base + "." + culture name + ".resources", so "de" reads
        /// "Syranex.GS1.Resources.Gs1UiStrings.de.resources". The main assembly uses base +
        /// ".resources".
        /// </summary>
        private const string ResourceBaseName = "Syranex.GS1.Resources.Gs1UiStrings";
        private static readonly Assembly _assembly = typeof(Gs1UiStringsProvider).Assembly;

        // Locale suffixes (from existing .resources files) that have a satellite resource assembly.
        // Invariant (no suffix) and any culture not in this list fall back to English.
        private static readonly IReadOnlyList<CultureInfo> _knownSupportedCultures =
            new[] {
                "af-ZA", "ar", "bg", "cs", "da", "de", "en-GB", "es-ES", "es-MX",
                "et", "fi", "fr-FR", "fr-CA", "he-IL", "hi-IN", "hr", "hu",
                "id-ID", "it", "ja", "ko", "lt-LT", "lv-LV", "ms-MY", "nl", "no",
                "pl", "pt-BR", "pt-PT", "ro", "ru", "sk", "sl", "sv", "th-TH",
                "tr", "vi", "zh-CN", "zh-TW",
            }.Select(c => new CultureInfo(c)).ToList();

        /// <summary>
        /// Keys compare case-insensitively. Empty dictionaries are cached too, so a culture without
        /// a satellite is probed only once. Under contention GetOrAdd may run a factory more than
        /// once, but only one result is kept.
        /// </summary>
        private static readonly ConcurrentDictionary<string, IReadOnlyDictionary<string, string>> _cache =
            new ConcurrentDictionary<string, IReadOnlyDictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        /// <inheritdoc />
        public string GetTranslation(string key, CultureInfo culture)
        {
            // No culture => always load from the main assembly (Gs1UiStrings.resources).
            if (culture == null)
            {
                return LookupInDictionary(GetEnglishDictionary(), key);
            }

            // Null means no supported culture matched or its satellite yielded no strings.
            var dict = FindBestDictionary(culture);
            if (dict != null && dict.TryGetValue(key, out var value))
            {
                return value;
            }

            // Exact or parent culture not satisfied; try root assembly English.
            return LookupInDictionary(GetEnglishDictionary(), key);
        }

        /// <inheritdoc />
        public string GetTranslationByCultureName(string key, string cultureName)
        {
            // If no culture is created, the null-culture path returns English.
            return GetTranslation(key, CultureResolutionHelper.TryCreateCulture(cultureName));
        }

        private static string LookupInDictionary(IReadOnlyDictionary<string, string> dict, string key)
        {
            // A missing dictionary and a missing key both give null, which callers see as "no
            // translation".
            return dict == null ? null : (dict.TryGetValue(key, out var value) ? value : null);
        }

        private static IReadOnlyDictionary<string, string> GetEnglishDictionary()
        {
            return _cache.GetOrAdd(string.Empty, _ => LoadDictionaryFromMainAssembly());
        }

        /// <summary>
        /// Exposed for unit testing. Returns the best matching CultureInfo from supportedCultures for the given culture.
        /// </summary>
        internal static CultureInfo ResolveBestCulture(CultureInfo culture, IReadOnlyList<CultureInfo> supportedCultures)
        {
            return CultureResolutionHelper.ResolveBestCulture(culture, supportedCultures);
        }

        private static IReadOnlyDictionary<string, string> FindBestDictionary(CultureInfo culture)
        {
            // With no match there is nothing to load, so the caller falls back to English.
            var resolved = ResolveBestCulture(culture, _knownSupportedCultures);
            return resolved == null ? null : TryLoadSatelliteDictionary(resolved);
        }

        private static IReadOnlyDictionary<string, string> TryLoadSatelliteDictionary(CultureInfo culture)
        {
            // Only assembly-loading failures are swallowed. Any other exception escapes the
            // factory and nothing is cached for that culture.
            var dict = _cache.GetOrAdd(culture.Name, _ =>
            {
                try
                {
                    var satellite = _assembly.GetSatelliteAssembly(culture);
                    using (var stream = satellite.GetManifestResourceStream(ResourceBaseName + "." + culture.Name + ".resources"))
                    {
                        if (stream != null)
                        {
                            return MaterializeDictionary(new ResourceSet(stream));
                        }
                    }
                }
                catch (Exception ex) when (ex is FileNotFoundException || ex is FileLoadException || ex is BadImageFormatException)
                {
                    // No satellite assembly for this culture; silent return empty 
                }

                return (IReadOnlyDictionary<string, string>)new Dictionary<string, string>();
            });

            // An empty dictionary becomes null so GetTranslation goes straight to English.
            return dict.Count > 0 ? dict : null;
        }

        private static IReadOnlyDictionary<string, string> LoadDictionaryFromMainAssembly()
        {
            using (var stream = _assembly.GetManifestResourceStream(ResourceBaseName + ".resources"))
            {
                if (stream == null)
                {
                    // A missing main stream caches an empty English dictionary, so every fallback
                    // lookup returns null from then on.
                    return new Dictionary<string, string>();
                }

                return MaterializeDictionary(new ResourceSet(stream));
            }
        }

        private static IReadOnlyDictionary<string, string> MaterializeDictionary(ResourceSet resourceSet)
        {
            // Translation keys are case-sensitive, unlike the culture names in the cache.
            var dict = new Dictionary<string, string>(StringComparer.Ordinal);
            // The resource set is disposed after copying, so the cached dictionary does not depend
            // on the stream.
            using (resourceSet)
            {

                IDictionaryEnumerator enumerator = resourceSet.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    // Entries whose key or value is not a string are skipped, so non-string
                    // resources never appear.
                    if (enumerator.Key is string key &&
                        enumerator.Value is string value)
                    {
                        dict[key] = value;
                    }
                }
            }
            return dict;
        }
    }
}
