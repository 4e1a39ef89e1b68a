namespace TORVOVO.Common.Components
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    using TORVOVO.Common.Components.Properties;
    using TORVOVO.Common.DataModel;
    using PrintEngine.LabelEditor;
    using PrintEngine.LabelPartsDB;

    /// <summary>
    /// Convert two double values, a part family and a ruler unit to a string
    /// </summary>
    public class SizeTextConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        /// <summary>
        /// Converts the specified values.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Expects at least four values: width, height, family and unit. Fewer values throws
            // IndexOutOfRange; wrong types, such as UnsetValue during binding setup, give an empty
            // string.
            if (values[0] is double && values[1] is double && values[2] is LabelFamilyInfo && values[3] is RulerUnit)
            {
                // Width and height are held in inches; the millimetre branch scales them.
                double __width = (double)values[0];
                double __height = (double)values[1];
                LabelFamilyInfo __family = values[2] as LabelFamilyInfo;
                String __width2, __height2, __unit;
                if ((RulerUnit)values[3] == RulerUnit.Inches)
                {
                    __unit = "\"";
                    // Inches use the culture of the current thread and no fixed decimals, unlike
                    // millimetres.
                    __width2 = __width.ToString();
                    __height2 = __height.ToString();
                }
                else
                {
                    __unit = Resources.SizeTextConverter_MIllimeterShortForm;
                    // Example: 4 inches becomes 101.60 with two decimals.
                    __width2 = (__width * 25.4).ToString("F2");
                    __height2 = (__height * 25.4).ToString("F2");
                }

                // Continuous labels have no fixed height, so only the width is shown, for example
                // 4" followed by the family name.
                if (__family.Id == LabelFamilyInfo.ContinuousPartFamilyId)
                {
                    return __width2 + __unit + " " + __family.DisplayName;
                }
                else
                {
                    return __width2 + __unit + " x " + __height2 + __unit + " " + __family.DisplayName;
                }
            }

            return "";
        }

        /// <summary>
        /// Converts back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetTypes">The target types.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>Returns null.</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
