// Written for the build: shows a label part's name as the catalogue writes it (first letter in upper
// case, RelatedPart.UpdatePartNameByChangingFirstCharacter), like LabelPartColorNameConverter does for colours.
using System;
using System.Globalization;
using System.Windows.Data;
using PrintEngine.LabelPartsDB;

namespace TORVOVO.Common.Components
{
    public class LabelPartNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return RelatedPart.UpdatePartNameByChangingFirstCharacter(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
