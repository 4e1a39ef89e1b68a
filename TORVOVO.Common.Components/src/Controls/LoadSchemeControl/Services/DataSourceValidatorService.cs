/*
 * Checks that a bound text value names a usable data source file and returns the first failed
 * check as a resource message. The checks run in order: not null, not empty, an accepted extension
 * (via SchemeExtensionValidatorService), the file exists, a handler chosen by extension from
 * DataSourceInformationFactory can read it, and DataSourceAvailableService reports it available.
 * Each check assumes the earlier ones passed, so the file is only opened after its extension and
 * existence are confirmed. The handler reads the file once for the format check and again for the
 * availability check.
 */
using TORVOVO.Common.Components.Controls.LoadSchemeControl.Models;
using TORVOVO.Common.Components.Properties;
using System.Globalization;
using System.IO;
using System.Windows.Controls;

namespace TORVOVO.Common.Components.Controls.LoadSchemeControl.Services
{
    public class DataSourceValidatorService : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null)
            {
                return new ValidationResult(false, Resources.DataSourceValidator_Validate_ValueCannotBeNull);
            }
            string filePath;
            // The cast assumes a string; any other non-null value throws InvalidCastException
            // instead of returning a failed result.
            if (((string)value).Length > 0)
            {
                filePath = (string)value;
            }
            else
            {
                return new ValidationResult(false, Resources.DataSourceValidator_Validate_ValueCannotBeEmpty);
            }
            // Extension comes before the existence check, so a wrong extension is reported even
            // when the file is also missing.
            if (!ValidateFileExtension(filePath, cultureInfo))
            {
                return new ValidationResult(false, Resources.DataSourceValidator_Validate_InvalidDataSourceFileExtension);
            }
            if (!File.Exists(filePath))
            {
                return new ValidationResult(false, Resources.DataSourceValidator_Validate_DataSourceFileNotFound);
            }
            // Only reached for an existing file, so a failure here means the handler could not
            // read the expected content.
            if (!ValidateFileFormat(filePath))
            {
                return new ValidationResult(false, Resources.DataSourceValidator_Validate_InvalidDataSourceFileFormat);
            }
            if (!ValidateDataSourceIsAvailable(filePath))
            {
                return new ValidationResult(false, Resources.DataSourceValidator_Validate_DataSourceIsNotAvailable);
            }
            // Success carries an empty string rather than null as its error content.
            return new ValidationResult(true, string.Empty);
        }

        private bool ValidateFileExtension(string filePath, CultureInfo cultureInfo)
        {
            // Runs the full extension rule again, including its own null and empty checks, which
            // always pass here, and keeps only IsValid.
            return new SchemeExtensionValidatorService().Validate(filePath, cultureInfo).IsValid;
        }

        private bool ValidateFileFormat(string filePath)
        {
            string extension = Path.GetExtension(filePath);
            return GetDataSourceInformation(filePath, extension).IsValid;
        }

        /// <summary>
        /// A new factory is made on each call, so nothing is cached between validations.
        /// </summary>
        private IDataSourceInformationHandler GetDataSourceInformationHanlder(string extension)
        {
            var dataSourceInformationFactory = new DataSourceInformationFactory();
            return dataSourceInformationFactory.GetDataSourceInformationHandler(extension);
        }

        private DataSourceInformationToValidate GetDataSourceInformation(string filePath, string extension)
        {
            return GetDataSourceInformationHanlder(extension).GetDataSourceInformation(filePath);
        }

        private bool ValidateDataSourceIsAvailable(DataSourceInformationToValidate dataSourceInformation)
        {
            var dataSourceAvailableService = new DataSourceAvailableService();
            return dataSourceAvailableService.IsDataSourceAvailable(dataSourceInformation);
        }

        private bool ValidateDataSourceIsAvailable(string filePath)
        {
            string extension = Path.GetExtension(filePath);
            // Reads the file again with a fresh handler instead of reusing the result from
            // ValidateFileFormat.
            DataSourceInformationToValidate dataSourceInformation = GetDataSourceInformationHanlder(extension).GetDataSourceInformation(filePath);
            return ValidateDataSourceIsAvailable(dataSourceInformation);
        }
    }
}
