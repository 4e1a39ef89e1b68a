// Written for the build: checks that a print-to-file name is a full path (the advanced print
// settings' view models ask it before the dialog closes).
using System.Globalization;
using System.IO;
using System.Windows.Controls;

namespace TORVOVO.Common.Components
{
    public class AbsolutePathValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var path = value as string;
            if (string.IsNullOrWhiteSpace(path)
                || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0
                || !Path.IsPathRooted(path)
                || string.IsNullOrEmpty(Path.GetFileName(path)))
            {
                return new ValidationResult(false, Properties.Resources.EditorError_FilePathNotFoundOrInvalid);
            }

            return ValidationResult.ValidResult;
        }
    }
}
