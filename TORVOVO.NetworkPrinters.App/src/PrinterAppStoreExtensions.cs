using AppStoreServiceDtos;

namespace TORVOVO.NetworkPrinters.App
{
    /// <summary>
    /// Extension methods for converting objects to PrinterAppStoreContext.
    /// This allows any object with driver name and printer information to be easily converted
    /// for app-store mapping operations.
    /// </summary>
    internal static class PrinterAppStoreExtensions
    {
        /// <summary>
        /// Converts a PrinterInfoModel to a PrinterAppStoreContext for app-store mapping.
        /// </summary>
        public static PrinterAppStoreContext ToAppStoreContext(this PrinterInfoModel model)
        {
            // A null model gives a null context, and GetAppStoreAlias reads context.DriverName
            // without a null check.
            if (model == null)
                return null;

            // A model's PrinterDpi defaults to 0 until firmware info is set. In the mapper, 0
            // behaves like an unknown DPI and selects the 300 DPI alias.
            return new PrinterAppStoreContext(
                model.DriverName,
                model.PrinterDpi,
                model.EncodeRfidDataSupported
            );
        }
    }
}
