/*
 * Accepts a file path only by its extension, which must be one of four fixed scheme or definition
 * extensions, compared case-insensitively. Null and empty values fail with the same resource
 * messages that DataSourceValidatorService uses. The file is never opened or checked for
 * existence, so DataSourceValidatorService uses this rule as its first file check.
 */
using TORVOVO.Common.Components.Properties;
using System;
using System.Globalization;
using System.IO;
using System.Windows.Controls;

namespace TORVOVO.Common.Components.Controls.LoadSchemeControl.Services
{
    public class SchemeExtensionValidatorService : ValidationRule
    {
        /// <summary>
        /// Each constant keeps its leading dot because Path.GetExtension returns the extension with
        /// the dot.
        /// </summary>
        private const string LABELMARK_DEFINITION_EXTENSION = ".LMD";
        private const string LABELMARK_SCHEME_EXTENSION = ".LMS";
        private const string ADVSEQUENCE_SCHEME_EXTENSION = ".BWAS";
        private const string ADVIMPORT_SCHEME_EXTENSION = ".BWAI";

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null)
            {
                return new ValidationResult(false, Resources.DataSourceValidator_Validate_ValueCannotBeNull);
            }
            string filePath;
            // Non-string values throw on this cast rather than failing validation.
            if (((string)value).Length > 0)
            {
                filePath = (string)value;
            }
            else
            {
                return new ValidationResult(false, Resources.DataSourceValidator_Validate_ValueCannotBeEmpty);
            }
            if (!ValidateFileExtension(filePath))
            {
                return new ValidationResult(false, Resources.DataSourceValidator_Validate_InvalidDataSourceFileExtension);
            }

            return new ValidationResult(true, string.Empty);
        }

        private bool ValidateFileExtension(string filePath)
        {
            // A path with no extension gives an empty string, which matches none of the constants;
            // for example "scheme.lms" gives ".lms", which matches ".LMS" under OrdinalIgnoreCase.
            string extension = Path.GetExtension(filePath);

            var isAdvImport = extension.Equals(ADVIMPORT_SCHEME_EXTENSION, StringComparison.OrdinalIgnoreCase);
            var isLMD = extension.Equals(LABELMARK_DEFINITION_EXTENSION, StringComparison.OrdinalIgnoreCase);
            var isAdvSequence = extension.Equals(ADVSEQUENCE_SCHEME_EXTENSION, StringComparison.OrdinalIgnoreCase);
            var isLMS = extension.Equals(LABELMARK_SCHEME_EXTENSION, StringComparison.OrdinalIgnoreCase);

            return isAdvImport || isLMD || isAdvSequence || isLMS;
        }
    }
}
