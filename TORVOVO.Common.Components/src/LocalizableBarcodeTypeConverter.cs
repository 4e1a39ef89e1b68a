using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Convert any enum to a human readable string. Get back the string matching enum with current culture.
    /// Resource key follows this format BarcodeProperties_BarcodeType_{0}. If none can be found, it goes back to the ToString() mode
    /// </summary>
    public class LocalizableBarcodeTypeConverter : IValueConverter
    {
        /// <summary>
        /// The value's ToString() fills the placeholder, e.g. an enum member QRCode gives key
        /// BarcodeProperties_BarcodeType_QRCode.
        /// </summary>
        private const string ResourceNameFormat = "BarcodeProperties_BarcodeType_{0}";

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters",
        MessageId = @"Microsoft.Globalization.CultureInfo.get_InvariantCulture()", Justification = "Resource name")]

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Invariant culture keeps the resource key independent of the user's locale.
            string resourceName = string.Format(CultureInfo.InvariantCulture, ResourceNameFormat, value);
            string result = Properties.Resources.ResourceManager.GetString(resourceName);

            // A missing or empty resource falls back to the raw value text, so unlocalised types
            // still display.
            if (string.IsNullOrEmpty(result))
            {
                return System.Convert.ToString(value);
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
