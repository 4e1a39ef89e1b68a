/*
 * Adds barcode data, font, type, human-readable position, XY ratio and density to a shape that
 * also supports text; IsBarcodeValid reports the result as a BarcodeStatus.
 */
using PrintEngine.BarcodeLibrary;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor
{
    public interface IBarcodeShape : IShape, ISupportText
    {
        bool HasBarcodeData { get; set; }
		BarcodeEntity UdfBarcode { get; }
		UdfFont Font { get; }
		string Value { get; set; }
        string FontFamily { get; set; }
        double FontSize { get; set; }
		BarcodeType BarcodeType { get; set; }
		PositionPoint HumanReadableLocation { get; set; }
		double XYRatio { get; set; }
		double Density { get; }

		BarcodeStatus IsBarcodeValid();
    }
}
