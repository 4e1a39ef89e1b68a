// Written for the build: hides the categories listed in Blacklisted from the categories list
// (CategoriesControl's list box style holds one and reads its list back).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TORVOVO.Common.Components
{
    public class HiddenCategoryVisibilityConverter : IValueConverter
    {
        public List<string> Blacklisted { get; set; } = new List<string>();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is string category && Blacklisted != null && Blacklisted.Contains(category)
                ? Visibility.Collapsed
                : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
