using Syranex.GS1.Interfaces;
using Syranex.GS1.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;

namespace Syranex.GS1.Services
{
    /// <summary>
    /// Loads GS1 Application Identifier data from embedded resources.
    /// This class is responsible solely for loading data from the embedded JSON resource.
    /// </summary>
    public class Gs1DataLoader : IGs1DataLoader
    {
        #region Private Fields

        /// <summary>
        /// The embedded JSON is looked up by this exact manifest name, so renaming the file or its
        /// default namespace makes the bundled load throw FileNotFoundException.
        /// </summary>
        private const string EmbeddedResourceName = "Syranex.GS1.ApplicationIdentifiers.json";
        private const string AiDescriptionsResourceName = "Syranex.GS1.Resources.Gs1AiDescriptions";

        // Cache the assembly instance to avoid repeated lookups
        private static readonly Assembly _gs1Assembly = typeof(Gs1DataLoader).Assembly;

        #endregion

        #region Constructor

        public Gs1DataLoader()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the metadata from the last loaded GS1 JSON file.
        /// </summary>
        public Gs1FileMetadata Metadata { get; private set; } = new Gs1FileMetadata();

        public int ApplicationIdentifierMax { get { return Gs1DataModelUtils.ApplicationIdentifierMax; } }
        #endregion

        #region Public Methods

        /// <summary>
        /// Order matters: metadata is read from the full document before RemoveContextBlock cuts it
        /// down to a bare array, and derived fields are filled only after deserialization. A blank
        /// path means the bundled resource, and a null culture keeps the English descriptions from
        /// the JSON.
        /// </summary>
        public IList<ElementString> LoadApplicationIdentifiers(string filePath = null, CultureInfo culture = null)
        {
            string jsonContent;

            // Load from embedded resource or file
            if (string.IsNullOrWhiteSpace(filePath))
            {
                jsonContent = LoadFromEmbeddedResource();
            }
            else
            {
                jsonContent = LoadFromFile(filePath);
            }

            // Validate content
            if (string.IsNullOrWhiteSpace(jsonContent))
            {
                throw new FileLoadException("GS1 JSON standards data contains no content.");
            }

            // Extract metadata before processing
            Metadata = ParseMetadata(jsonContent);

            // Remove the context block
            jsonContent = RemoveContextBlock(jsonContent);
            if (string.IsNullOrWhiteSpace(jsonContent))
            {
                throw new FileLoadException("GS1 JSON standards data contains no JSON content after processing.");
            }

            // Deserialize
            var elementStrings = JsonConvert.DeserializeObject<List<ElementString>>(jsonContent);
            // A document that parses to null or to an empty array is rejected, so callers never
            // receive an empty list.
            if (elementStrings == null || elementStrings.Count == 0)
            {
                throw new FileLoadException("GS1 JSON standards data does not contain any application identifiers.");
            }

            // Populate derived properties
            PopulateCheckDigit(elementStrings);
            PopulateRequiresAndExcludes(elementStrings);

            // Apply localized descriptions if culture is specified
            if (culture != null)
            {
                ApplyLocalizedDescriptions(elementStrings, culture);
            }

            return elementStrings;
        }

        #endregion

        /// <summary>
        /// Populates the checkDigit property for each ElementString based on
        /// the 'checkDigit' flags in its component array.
        /// </summary>
        private static void PopulateCheckDigit(IList<ElementString> elements)
        {
            // An element with no components gets false, as does one whose components never set
            // checkDigit to true.
            foreach (var element in elements)
            {
                // The source JSON has a "checkDigit" property in the components.
                element.checkDigit = element.components?.Any(c => c.checkDigit == true) ?? false;
            }
        }

        /// <summary>
        /// Loads GS1 ApplicationIdentifiers using a culture name.
        /// </summary>
        /// <param name="filePath">The absolute path to a .json file. If null or empty, loads from embedded resource.</param>
        /// <param name="cultureName">The name of the culture to use for localization. If null, defaults to English.</param>
        /// <returns>A list of ElementString objects.</returns>
        /// <exception cref="System.IO.FileNotFoundException">Thrown when specified file doesn't exist.</exception>
        /// <exception cref="System.IO.FileLoadException">Thrown when content is invalid or empty.</exception>
        public IList<ElementString> LoadApplicationIdentifiersByCultureName(
            string filePath = null,
            string cultureName = null)
        {
            return LoadApplicationIdentifiers(filePath, CultureResolutionHelper.TryCreateCulture(cultureName));
        }

        #region Localization Methods

        #region Localization Methods

        /// <summary>
        /// Known-supported cultures in the order they should be tried for satellite satellite assembly localization.
        /// This list should contain all cultures the app explicitly supports.
        /// </summary>
        private static readonly IReadOnlyList<CultureInfo> _knownSupportedCultures =
            new[]
            {
                "bg", "cs", "da", "de", "en-GB", "es-ES", "es-MX", "et", "fi", "fr-FR",
                "fr-CA", "hr", "hu", "id-ID", "it", "ja", "ko", "ms-MY", "nl", "no",
                "pl", "pt-BR", "pt-PT", "ro", "ru", "sk", "sl", "sv", "th-TH", "tr",
                "vi", "zh-CN", "zh-TW"
            }
            .Select(c => new CultureInfo(c))
            .ToList();

        /// <summary>
        /// Applies localized AI descriptions from the satellite assembly if available.
        /// Tries the specified culture first, then falls back through the culture chain progressively.
        /// </summary>
        private static void ApplyLocalizedDescriptions(IList<ElementString> elements, CultureInfo culture)
        {
            // Try to find the best matching resource set
            using (var resourceSet = FindResourceSet(culture))
            {
                // Returning here leaves every description as loaded from the JSON.
                if (resourceSet == null)
                    return; // No localized resources available, keep English from JSON

                // Apply localized descriptions for each AI
                foreach (var element in elements)
                {
                    var localizedValue = GetLocalizedValue(resourceSet, element.applicationIdentifier);
                    // A missing or empty translation leaves that element's English description as
                    // it is.
                    if (!string.IsNullOrEmpty(localizedValue))
                    {
                        element.description = localizedValue;
                    }
                }
            }
        }

        /// <summary>
        /// Gets a localized value from the resource set for a given AI.
        /// Tries direct lookup first, then falls back to prefix match.
        /// </summary>
        private static string GetLocalizedValue(ResourceSet resourceSet, string applicationIdentifier)
        {
            // Try direct match: GS1BarcodeAiDescription_AI_01
            string key = $"GS1BarcodeAiDescription_AI_{applicationIdentifier}";
            string value = resourceSet.GetString(key);

            if (!string.IsNullOrEmpty(value))
                return value;

            // Try prefix fallback (e.g., AI "17" falls back to AI "10", AIs 91-99 fall back to AI "91")
            if (!int.TryParse(applicationIdentifier, out int ai))
                return null;

            string prefix;
            // AIs 91 to 99 share the key for 91; any other AI uses its value rounded down to a
            // multiple of ten, for example 17 becomes 10 and 8005 becomes 8000.
            if (ai >= 91 && ai <= 99)
            {
                prefix = "91";
            }
            else
            {
                // AIs below 10 parse to a single digit, so "01" gives the prefix "0", which
                // matches no "00" key.
                prefix = (ai / 10 * 10).ToString();
            }

            // An AI that is its own prefix, such as "10", has already failed the direct lookup, so
            // a second lookup would find nothing.
            if (prefix == applicationIdentifier)
                return null; // No meaningful prefix

            string prefixKey = $"GS1BarcodeAiDescription_AI_{prefix}";
            return resourceSet.GetString(prefixKey);
        }

        /// <summary>
        /// Finds the ResourceSet that best matches the specified culture.
        /// First tries to match the exact culture, then falls back through
        /// the culture chain progressively until a resource set is found.
        /// </summary>
        /// <param name="culture">The culture to find a resource set for</param>
        /// <returns>A ResourceSet or null if none found</returns>
        private static ResourceSet FindResourceSet(CultureInfo culture)
        {
            // CultureResolutionHelper.ResolveBestCulture already handles:
            // - Exact match (e.g., pt-BR -> pt-BR)
            // - Parent chain fallback (e.g., en-US -> en-GB -> en -> exact match)
            // - Neutral/invariant fallback (e.g., zh -> zh-CN)
            CultureInfo bestCulture = CultureResolutionHelper.ResolveBestCulture(culture, _knownSupportedCultures);

            if (bestCulture != null)
            {
                try
                {
                    // Only missing or bad satellite assemblies are caught below; any other
                    // exception reaches the caller.
                    var satelliteAssembly = _gs1Assembly.GetSatelliteAssembly(bestCulture);
                    // ResourceManager looks for "ClassName.cultureName.resources"
                    var resourceStreamName = $"Syranex.GS1.Resources.Gs1AiDescriptions.{bestCulture.Name}.resources";
                    // The stream is disposed when this block ends, after the ResourceSet has been
                    // built from it.
                    using (var resourceStream = satelliteAssembly.GetManifestResourceStream(resourceStreamName))
                    {
                        if (resourceStream != null)
                        {
                            return new ResourceSet(resourceStream);
                        }
                    }
                }
                catch (Exception ex) when (ex is FileNotFoundException || ex is FileLoadException || ex is BadImageFormatException)
                {
                    // Resource file not found or invalid
                }
            }

            // No available resource found
            return null;
        }

        #endregion

        #endregion

        #region Private Helper Methods (SRP - Single Responsibility)

        /// <summary>
        /// Loads GS1 data from the embedded JSON resource.
        /// </summary>
        private static string LoadFromEmbeddedResource()
        {
            var assembly = Assembly.GetExecutingAssembly();
            using (var stream = assembly.GetManifestResourceStream(EmbeddedResourceName))
            {
                if (stream == null)
                {
                    throw new FileNotFoundException(
                        $"Embedded resource '{EmbeddedResourceName}' not found in assembly {assembly.FullName}.");
                }

                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Loads GS1 data from a specified file path.
        /// </summary>
        private static string LoadFromFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException(
                    $"GS1 JSON standards file does not exist: {filePath}");
            }

            // The existence check comes first, so a missing file with the wrong extension reports
            // FileNotFoundException rather than ArgumentException.
            if (!Path.GetExtension(filePath).Equals(".json", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException(
                    $"File must have .json extension: {filePath}");
            }

            // StreamReader detects a UTF-8 or Unicode byte order mark and otherwise reads the file
            // as UTF-8.
            using (var reader = new StreamReader(filePath))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Parses metadata (issued date, last modified date) from GS1 JSON content.
        /// The metadata is stored in the first entry of the "applicationIdentifiers" array.
        /// </summary>
        public static Gs1FileMetadata ParseMetadata(string jsonContent)
        {
            var metadata = new Gs1FileMetadata();

            try
            {
                var jsonObject = JObject.Parse(jsonContent);
                // Only the first array entry is read for dates. A document without this array
                // returns empty metadata, but one that is not valid JSON throws FileLoadException.
                var firstElement= jsonObject["applicationIdentifiers"]?[0];

                if (firstElement != null)
                {
                    var issuedStr = firstElement["dc:issued"]?["@value"]?.ToString();
                    var lmStr = firstElement["dc:lastModified"]?["@value"]?.ToString();
                    // An unparseable date leaves that property at its default and does not throw.
                    // DateTime.TryParse uses the current culture.
                    if (  issuedStr is string issueStr && DateTime.TryParse(issuedStr,  out var idate))
                    {
                        metadata.IssuedDate = idate;
                    }
                    if (lmStr is string lastEditDateStr && DateTime.TryParse(lmStr, out var ldate))
                    {
                        metadata.LastModifiedDate = ldate;
                    }

                }
            }
            catch (Exception)
            {
                throw new FileLoadException("GS1 JSON standards file metadata could not be parsed (issue and last edit dates).");
            }

            return metadata;
        }

        /// <summary>
        /// Removes the JSON-LD context block, leaving only the array of ElementString objects.
        /// </summary>
        private static string RemoveContextBlock(string json)
        {
            // Find the AI "00" marker that signals the end of the context block
            int markerIndex = json.IndexOf("\"applicationIdentifier\": \"00\"");
            if (markerIndex == -1)
            {
                throw new FileLoadException(
                    $"GS1 data does not contain an application identifier with value '00'.");
            }

            // Remove the context block, keeping the opening brace
            json = json.Remove(1, markerIndex - 1);
            
            // fixup the beginning of the json for deserialization into an array
            json = "[" + json;
            
            // fixup the last closing bracket for deserialization into an array
            var lastCurly = json.LastIndexOf('}');
            if (lastCurly >= 0)
            {
                json = json.Remove(lastCurly, 1);
            }

            return json;
        }

        /// <summary>
        /// Populates the requiredIdentifiers and excludedIdentifiers string properties 
        /// from the requires and excludes token lists.
        /// </summary>
        private static void PopulateRequiresAndExcludes(IList<ElementString> elementStrings)
        {
            foreach(var  gsElement in elementStrings)
            {
                // Both lists are joined with " OR ", so the "oneOf" formatting below is never used
                // from here.
                gsElement.requiredIdentifiers= MandatoryAssociationsToString(gsElement.requires, " OR ");
                gsElement.excludedIdentifiers = MandatoryAssociationsToString(gsElement.excludes, " OR ");
            }
        }

        /// <summary>
        /// Converts mandatory association token lists to a formatted string.
        /// </summary>
        public static string MandatoryAssociationsToString(List<JToken> mandatoryAssociations, string joinString)
        {
            // A null or empty list yields null rather than an empty string.
            if (mandatoryAssociations == null)
            {
                return null;
            }
            var associations = JArray.FromObject(mandatoryAssociations);
            if (associations == null || associations.Count < 1)
            {
                return null;
            }

            var strings = new List<string>();

            foreach (var item in associations)
            {
                if (item.Type == JTokenType.Array)
                {
                    // A nested array is a set of AIs that must all be present, for example
                    // ["01","17"] becomes "(01 AND 17)".
                    var arrayAsString = string.Join(" AND ", item.Select(x => x.ToString()));
                    strings.Add($"({arrayAsString})");
                }
                else if (item.Type == JTokenType.Object)
                {
                    var itemObject = (JObject)item;
                    // Special handling for AI ranges
                    if (itemObject.ContainsKey("start") && itemObject.ContainsKey("end"))
                    {
                        // A range object becomes "(start-end)", for example start 3100 and end
                        // 3105 give "(3100-3105)".
                        strings.Add($"({itemObject["start"]}-{itemObject["end"]})");
                    }
                    else
                    {
                        strings.Add(item.ToString());
                    }
                }
                else
                {
                    strings.Add(item.ToString());
                }
            }

        
            // Only the literal "oneOf" switches to this format; any other value is used as the
            // separator.
            if (joinString != "oneOf")
            {
                return string.Join(joinString, strings);
            }
            
            if (strings.Count == 1)
            {
                var ai = strings[0];
                // A single entry drops its outer parentheses, so "(01 AND 17)" becomes "01 AND
                // 17".
                if (ai.StartsWith("(") && ai.EndsWith(")"))
                {
                    ai = ai.Substring(1, strings[0].Length - 2);
                }
                return ai;
            }

            // The result contains HTML markup and padding spaces, so it is only suitable for HTML
            // display.
            return $" <span title=\"select one of\">oneOf</span>({string.Join(", ", strings)}) ";
        }
        #endregion
        
    }
}
