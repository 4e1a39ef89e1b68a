using System;
using System.Globalization;
using System.Windows.Data;
using TORVOVO.Common.Components.Properties;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// This is one-way only. Only the exact, case-sensitive string M211 is rewritten, and every
    /// other value, including null and non-strings, is returned unchanged.
    /// </summary>
    public class AppendPrinterNameConverter : IValueConverter
    {
        // Internal consts
        private const string ResourceNameFormat = "Printer_DesignOnly";
        private const string M211 = "M211";

        #region IValueConverter Implementation

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            String s = value as String;
            if (s == null || !s.Equals(M211))
            {
                return s; // Also accounts for null value
            }

            // The matched name is passed as {0} into the format read from the resource.
            s = System.Convert.ToString(string.Format(Resources.ResourceManager.GetString(ResourceNameFormat), s));

            // If there is no resource for the given enum, just return the enum converted to a string
            return (String.IsNullOrEmpty(s) ?
                System.Convert.ToString(value) : s);
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
