/*
 * Maps a bound CartridgeType value to a localized cartridge name from the resources, falling back
 * to an unknown-cartridge name.
 */
using TORVOVO.Common.Components.Properties;
using PrintEngine.PrinterServices.Caltenor;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Resources;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Converter from InkCartridge to its name
    /// </summary>
    public class InkCartridgeNameConverter : IValueConverter
    {
        #region IValueConverter Implementation

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a boxed CartridgeType, including null, gives a nullable
            // without a value and falls through to the unknown name.
            var inkCartridge = value as CartridgeType?;

            if (inkCartridge.HasValue)
            {
                switch (inkCartridge.GetValueOrDefault())
                {
                    case CartridgeType.ThreeColor:
                        return Resources.CartridgeName_J20_CMY;

                    case CartridgeType.SpotRed:
                        return Resources.CartridgeName_J20_RYK;
                }
            }
            // Also reached for every cartridge type other than ThreeColor and SpotRed.
            return Resources.CartridgeName_Unknown;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: binding back to the source throws.
            throw new NotImplementedException();
        }

        #endregion
    }
}
