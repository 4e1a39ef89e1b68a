/*
 * Translates between text that holds a "{StringResource key}" placeholder and the resource string
 * for that key, in both directions, for a given culture. ReplaceWithResourceString looks up the
 * key found in the first brace pair. ReplaceWithResourceKey searches the culture's resource set
 * for the entry whose value equals the text and rebuilds the placeholder from its key. Null or
 * empty input gives an empty string, and a lookup that throws gives the input back unchanged.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;

namespace TORVOVO.Common.Components.Controls.ChicletsControls
{
    public class CombineResourceManager
    {
        private const string STRING_RESOURCE = "StringResource";
        private const string START_STRING_RESOURCE = "{StringResource";
        private const string CLOSING_STRING_RESOURCE = "}";

        private readonly ResourceManager _resourceManager;

        public CombineResourceManager(ResourceManager resourceManager)
        {
            _resourceManager = resourceManager;
        }

        public string GetString(string key, CultureInfo cultureInfo)
        {
            return _resourceManager.GetString(key, cultureInfo);
        }

        /// <summary>
        /// Only the first brace pair counts, and any text around it is dropped: "Sep:
        /// {StringResource Comma}" yields just the value for key "Comma".
        /// </summary>
        public string ReplaceWithResourceString(string content, CultureInfo cultureInfo)
        {
            if (string.IsNullOrEmpty(content))
            {
                return string.Empty;
            }
            return Localize(content, _resourceManager, cultureInfo);
        }

        public string ReplaceWithResourceKey(string content, CultureInfo cultureInfo)
        {
            if (string.IsNullOrEmpty(content))
            {
                return string.Empty;
            }
            return Delocalize(content, _resourceManager, cultureInfo);
        }

        private string Localize(string content, ResourceManager resourceManager, CultureInfo culture)
        {
            var regEx = new Regex(@"{[^}]*}", RegexOptions.Multiline);
            MatchCollection match = regEx.Matches(content);
            string replacementKey, returnStr;
            if (match.Count > 0)
            {
                // The prefix and the closing brace are stripped and the rest trimmed, so
                // "{StringResource  Comma }" gives key "Comma". A pair without the prefix, such as
                // "{Other}", becomes the key "{Other".
                replacementKey = match[0].Value.Replace(START_STRING_RESOURCE, string.Empty).Replace(CLOSING_STRING_RESOURCE, string.Empty).Trim();
                try
                {
                    // A key with no resource gives an empty string, not the original text. Only an
                    // exception from the lookup returns the content.
                    returnStr = resourceManager.GetString(replacementKey, culture) ?? string.Empty;
                }
                catch (Exception)
                {
                    returnStr = content;
                }
            }
            else
            {
                return content;
            }
            return returnStr;
        }

        /// <summary>
        /// Matching is exact, on each value's ToString, against the culture's resource set, with
        /// fallback to parent cultures allowed.
        /// </summary>
        private string Delocalize(string content, ResourceManager resourceManager, CultureInfo culture)
        {
            try
            {
                // DictionaryEntry is a struct, so with no match FirstOrDefault gives an entry
                // whose Key is null. The ToString call below then throws, and the catch returns
                // the content unchanged.
                DictionaryEntry entry = resourceManager.GetResourceSet(culture, true, true).OfType<DictionaryEntry>().FirstOrDefault(
                        e => e.Value.ToString() == content);
                string key = entry.Key.ToString();
                return GetReplacementKey(key);
            }
            catch (Exception)
            {
                return content;
            }
        }

        private string GetReplacementKey(string placeHolder)
        {
            // Key "Comma" becomes "{StringResource Comma}", the form Localize parses back.
            return START_STRING_RESOURCE + string.Format(" {0}", placeHolder) + CLOSING_STRING_RESOURCE;
        }
    }
}
