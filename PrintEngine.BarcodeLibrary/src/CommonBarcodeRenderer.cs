using System;
using System.Windows;
using System.Windows.Media;
using PrintEngine.UDF;

namespace PrintEngine.BarcodeLibrary
{
    /// <summary>
    /// Encodes a barcode entity and measures it: module width is the entity's density (inches),
    /// a linear barcode is as high as the entity, the modules of a 2D barcode are square (times
    /// the XY ratio when it is set). Sizes are in drawing units, 96 per inch.
    /// </summary>
    public class CommonBarcodeRenderer
    {
        public const double DotsPerInch = 96.0;
        private const double HumanReadableGap = 2.0;

        /// <summary>
        /// The data as the encoder takes it (HIBC data starts with '+').
        /// </summary>
        public static string GetPrefixedBarcodeValueForEncoding(BarcodeEntity barcode, string data)
        {
            if (barcode != null && barcode.BarcodeType == BarcodeType.HIBC && data != null && !data.StartsWith("+", StringComparison.Ordinal))
                return "+" + data;
            return data;
        }

        /// <summary>
        /// The mask that shows the text and its check digit as they are, one '#' per character.
        /// </summary>
        public static string CreateDefaultMask(string humanReadableText, string checkDigit)
        {
            string text = humanReadableText ?? string.Empty;
            if (!string.IsNullOrEmpty(checkDigit) && !text.EndsWith(checkDigit, StringComparison.Ordinal))
                text += checkDigit;
            return new string('#', text.Length);
        }

        public static Typeface CreateTypeface(UdfFont font)
        {
            return new Typeface(new FontFamily(font?.FontFamily ?? UdfFont.DefaultFontFamily),
                                font != null && font.Italic ? FontStyles.Italic : FontStyles.Normal,
                                font != null && font.Bold ? FontWeights.Bold : FontWeights.Normal,
                                FontStretches.Normal);
        }

        /// <summary>
        /// Encodes the entity's value as it is printed.
        /// </summary>
        public BarcodeModel Encode(BarcodeEntity barcode)
        {
            var checkDigitAlgorithm = barcode.CheckDigitAlgorithm;
            string mask = barcode.Template;
            string data = BarcodeProperties.AdjustData(barcode.BarcodeType, ref checkDigitAlgorithm, barcode.Value, ref mask);
            data = GetPrefixedBarcodeValueForEncoding(barcode, data);
            return BarcodeEncoder.GetEncoder(barcode.BarcodeType).Encode(data, checkDigitAlgorithm);
        }

        /// <summary>
        /// The size of the symbol alone.
        /// </summary>
        public Size CalculateSymbolSize(BarcodeEntity barcode, BarcodeModel model)
        {
            double module = barcode.Density * DotsPerInch;
            double width = model.Columns * module;
            if (!model.IsTwoDimensional)
                return new Size(width, Math.Max(0, barcode.Height * DotsPerInch - HumanReadableHeight(barcode)));
            double ratio = barcode.XYRatio > 0 ? barcode.XYRatio : 1.0;
            return new Size(width, model.Rows * module * ratio);
        }

        /// <summary>
        /// The height the human-readable text takes below or above a linear barcode.
        /// </summary>
        public double HumanReadableHeight(BarcodeEntity barcode)
        {
            if (barcode.HumanReadableLocation == PositionPoint.None || BarcodeTypeInfo.GetInfo(barcode.BarcodeType).IsTwoDimensional || barcode.Font == null)
                return 0;
            return barcode.Font.Size * DotsPerInch / 72.0 * 1.2 + HumanReadableGap;
        }

        /// <summary>
        /// The bounds at the entity's position (not rotated); withHumanReadable adds the text of
        /// a linear barcode.
        /// </summary>
        public Rect CalculateBounds(BarcodeEntity barcode, bool withHumanReadable = true)
        {
            var model = Encode(barcode);
            var size = CalculateSymbolSize(barcode, model);
            if (withHumanReadable && !model.IsTwoDimensional)
                size.Height += HumanReadableHeight(barcode);
            return new Rect(new Point(barcode.Position.X * DotsPerInch, barcode.Position.Y * DotsPerInch), size);
        }

        /// <summary>
        /// The largest size within the given one that a fit-to-frame barcode takes: a linear
        /// barcode fills it, a 2D barcode keeps its proportions. The result is in the units of
        /// the given size.
        /// </summary>
        public Size CalculateFitToFrameBounds(BarcodeEntity barcode, Size frame)
        {
            var model = Encode(barcode);
            if (!model.IsTwoDimensional)
                return frame;
            var natural = CalculateSymbolSize(barcode, model);
            double aspect = natural.Width / natural.Height;
            double width = Math.Min(frame.Width, frame.Height * aspect);
            return new Size(width, width / aspect);
        }

        public BarcodeStatus IsBarcodeValid(BarcodeEntity barcode)
        {
            try
            {
                Encode(barcode);
            }
            catch (InvalidLengthException)
            {
                return BarcodeStatus.InvalidLength;
            }
            catch (EncodingException ex)
            {
                return ex.Message.Contains("not supported") ? BarcodeStatus.NotSupported : BarcodeStatus.InvalidData;
            }
            return IsMinMaxViolated(barcode) ? BarcodeStatus.DensityTooSmall : BarcodeStatus.Valid;
        }

        /// <summary>
        /// True when the density is outside the range of the symbology.
        /// </summary>
        public bool IsMinMaxViolated(BarcodeEntity barcode)
        {
            var range = BarcodeTypeInfo.GetInfo(barcode.BarcodeType).DensityProperty;
            return barcode.Density < range.Minimum || barcode.Density > range.Maximum;
        }

        public bool IsBarcodeDataValidWithDensity(BarcodeEntity barcode)
        {
            return IsBarcodeValid(barcode) == BarcodeStatus.Valid;
        }
    }
}
