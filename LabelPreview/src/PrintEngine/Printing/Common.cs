// Written for the build: printer checks shared by the print path (DirectLabelRenderer), the print
// preview (PrintPreviewControl) and the print dialog (TORVOVO.Common.Components' PrintControl).
using PrintEngine.PrinterSpecificInfo;

namespace PrintEngine.Printing
{
    public static partial class Common
    {
        /// <summary>
        /// True when the printer data marks the driver's model as an enhanced (colour background)
        /// inkjet printer; false for an empty or unknown driver name.
        /// </summary>
        public static bool IsEnhancedColorFeatureInkjetPrinter(string driverName)
        {
            if (string.IsNullOrEmpty(driverName))
                return false;
            return PrinterSpecificInfoDataBase.Instance.IsEnhancedInkjetPrinter(driverName);
        }
    }
}
