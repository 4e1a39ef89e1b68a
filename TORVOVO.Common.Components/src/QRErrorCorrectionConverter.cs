/*
 * One-way WPF value converter that shows a QR error-correction level as its localized resource
 * text; converting back throws NotSupportedException.
 */
using PrintEngine.UDF;
using System;
using System.Globalization;
using System.Windows.Data;

namespace TORVOVO.Common.Components
{
    public class QRErrorCorrectionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value's string form is parsed as an enum name or number. A parsed value other
            // than L, M, Q or H is returned as its string, and a null or unparsable value is
            // returned unchanged.
            if (value != null && Enum.TryParse<QRErrorCorrection>(value.ToString(), out var errorCorrection))
            {
                switch (errorCorrection)
                {
                    case QRErrorCorrection.L:
                        return Properties.Resources.QRErrorCorrectionLevel_L;
                    case QRErrorCorrection.M:
                        return Properties.Resources.QRErrorCorrectionLevel_M;
                    case QRErrorCorrection.Q:
                        return Properties.Resources.QRErrorCorrectionLevel_Q;
                    case QRErrorCorrection.H:
                        return Properties.Resources.QRErrorCorrectionLevel_H;
                    default:
                        return value.ToString();
                }
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
