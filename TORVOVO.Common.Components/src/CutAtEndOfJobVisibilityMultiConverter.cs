/*
 * Decides, from six bound values, whether the cut-at-end-of-job option applies, and returns true,
 * false or null. Null means the array does not hold exactly six values, or one of the five
 * non-string inputs is missing or of the wrong type. Otherwise, a Syranex J7300 or M811J printer
 * with end-of-job allowed yields true before any blocking condition is checked. After that,
 * certain ink types, a 4-up label, finished background image processing, or a J7300 with an OCM
 * error yield false, and every remaining case yields true.
 */
using System;
using System.Windows.Data;
using PrintEngine.Common;
using PrintEngine.Printing;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Multi converter for printer cut enabled.. Use like this:
    /// &lt;Converters:CutAtEndOfJobVisibilityMultiConverter x:Key="CutAtEndOfJobVisibilityMultiConverter" /&gt;
    /// </summary>
    public class CutAtEndOfJobVisibilityMultiConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Implementation
        /// <summary>
        /// values 
        /// 0 ColorType?           inkType
        /// 1 bool?                IsLabel4up
        /// 2 bool?                IsBGImageProcessingCompleted
        /// 3 string               PrinterType
        /// 4 bool?                LPAnalOCMError
        /// 5 PrintOptions         printOptions
        /// 
        /// </summary>
        public object Convert(object[] values, Type targetType, Object parameter, System.Globalization.CultureInfo culture )
        {
            // Must have six values.
            // Only return a value if all of them are non-null
            if (values.Length != 6)
            {
                return null;
            }

            // The as casts turn a missing or wrongly typed binding value into null instead of
            // throwing, so the null check below can catch it.
            ColorType? inkType = values[0] as ColorType?;
            bool? isLabel4up = values[1] as bool?;
            bool? isBGImageProcessingCompleted = values[2] as bool?;
            string printerType = values[3] as string;
            bool? isLPAnalOCMError = values[4] as bool?;
            PrintOptions printOptions = values[5] as PrintOptions;

            if (!inkType.HasValue ||
                !isLabel4up.HasValue ||
                !isBGImageProcessingCompleted.HasValue ||
                !isLPAnalOCMError.HasValue ||
                printOptions == null
                )
            {
                return null;
            }

            // Checked first, so for these printers AllowEndOfJob beats every blocking condition
            // below; for example a J7300 with an OCM error and AllowEndOfJob set still returns
            // true.
            if ((PrintEngine.Printing.Common.IsSyranexJ7300Printer(printerType) || PrintEngine.Printing.Common.IsSyranexM811JPrinter(printerType)) && printOptions.AllowEndOfJob)
            {
                return true;
            }
            else if (inkType.Value == ColorType.JetX2 ||
                     inkType.Value == ColorType.JetM4 ||
                     isLabel4up.Value ||
                     isBGImageProcessingCompleted.Value ||
                     (PrintEngine.Printing.Common.IsSyranexJ7300Printer(printerType) && isLPAnalOCMError.Value))
            {
                // Any single condition above is enough to return false; the OCM error only counts
                // when the printer is a J7300.
                return false;
            }
            else
            {
                // Reached when no blocking condition holds, whatever the printer type.
                return true;
            }
        }

        /// <summary>
        /// ConvertBack is not implemented
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
