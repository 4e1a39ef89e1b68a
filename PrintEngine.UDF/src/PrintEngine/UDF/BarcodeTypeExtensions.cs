using System.Linq;
using Syranex.GS1.Models;

namespace PrintEngine.UDF
{
    /// <summary>
    /// Extensions methods for BarcodeType type
    /// </summary>
    public static class BarcodeTypeExtensions
    {
        /// <summary>
        /// Is this barcode type one of the GS1 ones
        /// GS1-128, GS1-DataMatrix or GS1 QR
        /// </summary>
        /// <param name="barcodeType"></param>
        /// <returns></returns>
        public static bool IsGs1TypeBarcode(this BarcodeType barcodeType)
        {
            // Only these three kinds count as GS1; every other kind maps to null in
            // ToGs1BarcodeType.
            return (barcodeType == BarcodeType.GS1128 ||
                    barcodeType == BarcodeType.GS1DataMatrix ||
                    barcodeType == BarcodeType.GS1QR);
        }

        /// <summary>
        /// To Gs1BarcodeType from BarcodeType
        /// </summary>
        /// <param name="barcodeType"></param>
        /// <returns></returns>
        public static Gs1BarcodeType? ToGs1BarcodeType(this BarcodeType barcodeType)
        {
            // Keep this switch in step with IsGs1TypeBarcode so a true result always has a GS1
            // equivalent.
            switch (barcodeType)
            {
                case BarcodeType.GS1128:
                    return Gs1BarcodeType.Gs1_128;
                case BarcodeType.GS1DataMatrix:
                    return Gs1BarcodeType.Gs1DataMatrix;
                case BarcodeType.GS1QR:
                    return Gs1BarcodeType.Gs1QRCode;
                default:
                    return null;
            }
        }
    }
}
