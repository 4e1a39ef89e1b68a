using System;
using System.Globalization;
using System.Windows.Data;
using PrintEngine.PrinterServices.Caltenor;
using TORVOVO.Common.Components.Properties;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Converter to obtain cartridge colours from the type
    /// </summary>
    public class InkCartridgeToColorsStringConverter : IValueConverter
    {
        // Internal consts
        private const string ResourceNameFormat = "InkCartridgeColors_Colors_{0}";

        #region IValueConverter Implementation

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The key is built with the invariant culture. For example, CartridgeType.ThreeColor
            // gives "InkCartridgeColors_Colors_ThreeColor".
            string s = string.Format(CultureInfo.InvariantCulture, ResourceNameFormat, value);
            s = Resources.ResourceManager.GetString(s);

            // If there is no resource for the given enum, just return the enum converted to a string
            return (String.IsNullOrEmpty(s) ?
                System.Convert.ToString(value) : s);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
