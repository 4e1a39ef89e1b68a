using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using TORVOVO.Core;
using TORVOVO.Core.Services;
using TORVOVO.Common.Components.Properties;

namespace TORVOVO.Common.Components.Helpers
{
    public static class FileNameValidator
    {
        // Define valid special characters for Cloud (hyphen, underscore and space)
        private static readonly char[] _additionalValidCloudChars = new char[] { '-', '_', ' ' };

        private static readonly Regex _localFileRegex;

        static FileNameValidator()
        {
            // Build all invalid characters for file system operations
            string invalidFileChars = new string(Path.GetInvalidFileNameChars());
            // Escaped so characters like backslash or ] are treated literally inside the character
            // class.
            _localFileRegex = new Regex("[" + Regex.Escape(invalidFileChars) + "]");
        }

        /// <summary>
        /// Validates file name based on source - local file system or cloud
        /// </summary>
        /// <param name="fileName">Name to validate</param>
        /// <param name="isCloud">True for cloud source, false for local file system</param>
        /// <returns>Whether file name is valid for the specified source</returns>
        public static bool IsValid(string fileName, bool isCloud)
        {
            // Check for null or empty strings
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return false;
            }

            // Check for invalid characters using the prebuilt regex
            if (_localFileRegex.IsMatch(fileName))
            {
                return false;
            }

            // Apply stricter validation for cloud names
            if (isCloud)
            {
                // For cloud: Allow letters, digits, underscore, hyphen, and space
                // Convert string to list of chars, filter out allowed chars, and check if any remain
                if (fileName.ToCharArray().Where(c => !char.IsLetterOrDigit(c) && 
                                                      !_additionalValidCloudChars.Contains(c))
                                                      .ToList().Any())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Validates a file name and shows an error message if invalid
        /// </summary>
        /// <param name="uiService">The UI service to display error messages</param>
        /// <param name="metadata">The metadata containing the file name to validate</param>
        /// <param name="isCloud">Whether the validation is for cloud storage</param>
        /// <returns>True if the file name is valid, false otherwise</returns>
        public static bool IsValidWithMessage(IUserInteractionService uiService, IMetadataBase metadata, bool isCloud)
        {
            if (metadata == null)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(metadata.FileName))
            {
                uiService.ShowError(Resources.SaveControl_NameCantBeSpaces);
                return false;
            }

            if (!IsValid(metadata.FileName, isCloud))
            {
                if (isCloud)
                {
                    uiService.ShowError(string.Format(Resources.SaveControl_InvalidCharactersCloud, metadata.FileName));
                }
                else
                {
                    uiService.ShowError(string.Format(Resources.SaveControl_InvalidCharacters, metadata.FileName));
                }

                return false;
            }

            // FileName plus three characters plus Category must stay under 177: a 150 character
            // name with a 24 character category is rejected. A null Category throws here.
            if ((metadata.FileName.Length + 3 + metadata.Category.Length) >= 177)
            {
                uiService.ShowError(metadata.FileName + System.Environment.NewLine + Resources.SaveControl_NameTooLong);
                return false;
            }

            return true;
        }
    }
}
