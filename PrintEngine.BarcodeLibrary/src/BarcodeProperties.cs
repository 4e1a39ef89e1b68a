using System;
using System.Linq;
using PrintEngine.UDF;

namespace PrintEngine.BarcodeLibrary
{
    /// <summary>
    /// Data and human-readable rules of the symbologies. A mask shows how the human-readable
    /// text is printed: '#' takes the next character of the text, '|' starts a new group, any
    /// other character is printed as it is.
    /// </summary>
    public static class BarcodeProperties
    {
        /// <summary>
        /// The mask a symbology prints its text with when the barcode has none ("" when the text
        /// is printed as it is or not at all).
        /// </summary>
        public static string GetDefaultMask(BarcodeType barcodeType, PositionPoint humanReadableLocation, string value)
        {
            if (humanReadableLocation == PositionPoint.None)
                return string.Empty;
            switch (barcodeType)
            {
                case BarcodeType.EAN13:
                case BarcodeType.JAN13:
                    return "#|######|######";
                case BarcodeType.EAN8:
                    return "####|####";
                case BarcodeType.UPCA:
                    return "#|#####|#####|#";
                case BarcodeType.UPCE:
                case BarcodeType.UPCE1:
                    return "#|######|#";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The data as the encoder takes it: spaces are dropped from numeric symbologies and
        /// Code 39 is upper case. The check digit algorithm is cleared for symbologies that carry
        /// their own error checking.
        /// </summary>
        public static string AdjustData(BarcodeType barcodeType, ref CheckDigitAlgorithm checkDigitAlgorithm, string value, ref string mask)
        {
            string data = value ?? string.Empty;
            if (BarcodeTypeInfo.GetInfo(barcodeType).IsNumeric)
                data = new string(data.Where(c => !char.IsWhiteSpace(c)).ToArray());
            if (barcodeType == BarcodeType.Code39)
                data = data.ToUpperInvariant();
            if (BarcodeTypeInfo.GetInfo(barcodeType).IsTwoDimensional)
                checkDigitAlgorithm = CheckDigitAlgorithm.None;
            if (mask == null)
                mask = string.Empty;
            return data;
        }
    }

    /// <summary>
    /// A numeric setting of a symbology: its default and allowed range.
    /// </summary>
    public class BarcodeSettingInfo
    {
        public BarcodeSettingInfo(double defaultValue, double minimum, double maximum)
        {
            DefaultValue = defaultValue;
            Minimum = minimum;
            Maximum = maximum;
        }

        public object DefaultValue { get; private set; }
        public double Minimum { get; private set; }
        public double Maximum { get; private set; }
    }

    /// <summary>
    /// What the editor needs to know of a symbology. Densities are module widths in inches.
    /// </summary>
    public class BarcodeTypeInfo
    {
        private BarcodeTypeInfo(BarcodeType barcodeType)
        {
            BarcodeType = barcodeType;
            IsTwoDimensional = barcodeType == BarcodeType.QR || barcodeType == BarcodeType.GS1QR || barcodeType == BarcodeType.DataMatrix
                               || barcodeType == BarcodeType.GS1DataMatrix || barcodeType == BarcodeType.PDF417 || barcodeType == BarcodeType.MicroPDF417
                               || barcodeType == BarcodeType.Aztec || barcodeType == BarcodeType.CodablockF;
            IsNumeric = barcodeType.ToString().StartsWith("EAN", StringComparison.Ordinal) || barcodeType.ToString().StartsWith("UPC", StringComparison.Ordinal)
                        || barcodeType == BarcodeType.JAN13 || barcodeType == BarcodeType.ITF14 || barcodeType == BarcodeType.Interleaved2of5
                        || barcodeType == BarcodeType.MSI || barcodeType == BarcodeType.Postnet || barcodeType == BarcodeType.Ext2 || barcodeType == BarcodeType.Ext5;
            Category = barcodeType == BarcodeType.GS1128 || barcodeType == BarcodeType.GS1DataMatrix || barcodeType == BarcodeType.GS1QR
                ? BarcodeCategory.GS1
                : IsTwoDimensional ? BarcodeCategory.TwoDimensional : BarcodeCategory.Linear;
            DensityProperty = IsTwoDimensional
                ? new BarcodeSettingInfo(0.02, barcodeType == BarcodeType.QR || barcodeType == BarcodeType.GS1QR ? 0.0001 : 0.001, 1.0)
                : new BarcodeSettingInfo(0.013, 0.001, 1.0);
        }

        public BarcodeType BarcodeType { get; private set; }
        public BarcodeCategory Category { get; private set; }
        public bool IsTwoDimensional { get; private set; }
        public bool IsNumeric { get; private set; }
        public BarcodeSettingInfo DensityProperty { get; private set; }

        public static BarcodeTypeInfo GetInfo(BarcodeType barcodeType)
        {
            return new BarcodeTypeInfo(barcodeType);
        }
    }
}
