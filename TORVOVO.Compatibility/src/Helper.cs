/*
 * Classifies a file header dictionary by its FileFormat value and reads its auto-size flag. Each
 * format check reads the value through GetHeaderValue, and returns false when the key is missing,
 * empty or whitespace. Otherwise it does an exact, case-sensitive match against a file code and a
 * template code.
 */
using System;
using System.Collections.Generic;

namespace TORVOVO.Compatibility
{
    internal static class Helper
    {
        internal static bool IsVELMENIXFileOrTemplate(Dictionary<string, string> header)
        {
            string fileFormat = GetHeaderValue(header, Constants.HeaderKeyFileFormat);
            if (string.IsNullOrWhiteSpace(fileFormat)) return false;
            return fileFormat == Constants.VELMENIXFile || fileFormat == Constants.VELMENIXTemplate;
        }

        internal static bool IsLM6FileOrTemplate(Dictionary<string, string> header)
        {
            string fileFormat = GetHeaderValue(header, Constants.HeaderKeyFileFormat);
            if (string.IsNullOrWhiteSpace(fileFormat)) return false;
            return fileFormat == Constants.LM6File || fileFormat == Constants.LM6Template;
        }

        internal static bool IsLM5FileOrTemplate(Dictionary<string, string> header)
        {
            string fileFormat = GetHeaderValue(header, Constants.HeaderKeyFileFormat);
            if (string.IsNullOrWhiteSpace(fileFormat)) return false;
            return fileFormat == Constants.LM5File || fileFormat == Constants.LM5Template;
        }

        /// <summary>
        /// Returns false when the key is missing or its value doesn't parse as a bool.
        /// bool.TryParse ignores case, so "TRUE" also counts.
        /// </summary>
        internal static bool GetIsAutoSize(Dictionary<string, string> header)
        {
            bool isFlagSetToTrue = false;
            string value;
            if (header.TryGetValue(Constants.HeaderKeyIsAutoSizeLabel, out value))
            {
                if (bool.TryParse(value, out isFlagSetToTrue))
                {
                    return isFlagSetToTrue;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the stored value, or null when the key is absent. The initial String.Empty is
        /// always overwritten by TryGetValue, so it never reaches the caller.
        /// </summary>
        internal static string GetHeaderValue(Dictionary<string, string> header, string key)
        {
            string value = String.Empty;
            if (header.TryGetValue(key, out value))
            {
                return value;
            }
            return null;
        }
    }
}
