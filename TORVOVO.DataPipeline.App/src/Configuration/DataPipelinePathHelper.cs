/*
 * Builds and parses the folders and file names used for saved pipeline configurations. Config
 * files live under the machine-wide application data folder. Each name joins a sanitized display
 * name and an eight-hex-digit short id, as in Name_1a2b3c4d.xml. TryParseConfigFileName reverses
 * that naming, and FindConfigFilePath relies on it to locate a file by id alone.
 */
using System;
using System.IO;
using System.Linq;

namespace TORVOVO.DataPipeline.App.Configuration
{
    internal static class DataPipelinePathHelper
    {
        private const string SyranexCorpFolder = "Syranex Corp";
        private const string DataPipelineFolder = "Data Pipeline";
        private const string SyranexTempFolder = "Syranex";
        private const string DataPipelineTempFolder = "DataPipeline";

        /// <summary>
        /// Display names are cut to this many characters after invalid characters are removed.
        /// </summary>
        internal const int MaxDisplayNameLength = 50;
        private const int ShortIdLength = 8;

        public static string GetConfigDirectory()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                SyranexCorpFolder,
                DataPipelineFolder);
        }

        /// <summary>
        /// A per-user temp location, kept apart from the shared config folder.
        /// </summary>
        public static string GetBdpStagingDirectory()
        {
            return Path.Combine(Path.GetTempPath(), SyranexTempFolder, DataPipelineTempFolder);
        }

        /// <summary>
        /// Only builds the path; no file or folder is checked or created.
        /// </summary>
        public static string GetConfigFilePath(string displayName, string shortId)
        {
            return Path.Combine(GetConfigDirectory(), BuildConfigFileName(displayName, shortId));
        }

        /// <summary>
        /// Finds the config file by its short id among the listed files, since the display name
        /// may come from the file contents rather than the file name; with no match, the path is
        /// built from both.
        /// </summary>
        public static string FindConfigFilePath(string displayName, string shortId)
        {
            var configDirectory = GetConfigDirectory();
            if (Directory.Exists(configDirectory))
            {
                // Files are checked in the order GetFiles returns them, and the first id match
                // wins, compared without regard to case. Names that do not parse are skipped.
                foreach (var fileInfo in new DirectoryInfo(configDirectory).GetFiles("*.xml"))
                {
                    if (TryParseConfigFileName(Path.GetFileNameWithoutExtension(fileInfo.Name), out _, out var fileShortId)
                        && string.Equals(fileShortId, shortId, StringComparison.OrdinalIgnoreCase))
                    {
                        return fileInfo.FullName;
                    }
                }
            }

            // The fallback path may point to a file that does not exist yet.
            return GetConfigFilePath(displayName, shortId);
        }

        /// <summary>
        /// A blank display name yields "_&lt;id&gt;.xml", which TryParseConfigFileName still
        /// accepts with an empty name.
        /// </summary>
        public static string BuildConfigFileName(string displayName, string shortId)
        {
            string safe = SanitizeDisplayName(displayName);
            return safe + "_" + shortId + ".xml";
        }

        public static string SanitizeDisplayName(string displayName)
        {
            if (string.IsNullOrWhiteSpace(displayName))
                return string.Empty;

            // Remove any character that is not permitted in a Windows filename.
            char[] invalidChars = Path.GetInvalidFileNameChars();
            // Splitting on the invalid characters and joining the pieces deletes those characters:
            // "Job: A/B?" becomes "Job AB".
            string sanitized = string.Concat(displayName.Trim()
                .Split(invalidChars, StringSplitOptions.RemoveEmptyEntries));

            // A removed character can expose a space: "Report *" leaves "Report ", which this trim
            // reduces to "Report".
            sanitized = sanitized.Trim();

            // TrimEnd after the cut drops any space that lands at the end.
            if (sanitized.Length > MaxDisplayNameLength)
                sanitized = sanitized.Substring(0, MaxDisplayNameLength).TrimEnd();

            return sanitized;
        }

        public static string GenerateShortId()
        {
            // The N format gives 32 lowercase hex digits, so these eight are accepted by
            // TryParseConfigFileName as they are.
            return Guid.NewGuid().ToString("N").Substring(0, ShortIdLength);
        }

        public static bool TryParseConfigFileName(string fileNameWithoutExtension, out string displayName, out string shortId)
        {
            displayName = null;
            shortId = null;

            if (string.IsNullOrWhiteSpace(fileNameWithoutExtension))
                return false;

            // The last underscore splits name from id, so names may contain underscores:
            // "Line_A_1A2B3C4D" gives "Line_A" and "1a2b3c4d".
            int underscoreIndex = fileNameWithoutExtension.LastIndexOf('_');
            if (underscoreIndex < 0)
                return false;

            string candidateId = fileNameWithoutExtension.Substring(underscoreIndex + 1);

            // The id must be exactly eight hex digits, in either case; anything else is rejected.
            if (candidateId.Length != ShortIdLength || !candidateId.All(c => (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F')))
                return false;

            string candidateName = fileNameWithoutExtension.Substring(0, underscoreIndex);
            // An empty name is allowed, but a whitespace-only one is not.
            if (candidateName.Length > 0 && string.IsNullOrWhiteSpace(candidateName))
                return false;

            displayName = candidateName;
            // The id is lowercased, while the name keeps its case.
            shortId = candidateId.ToLowerInvariant();
            return true;
        }
    }
}
