// Written for the build: the printer state that discovery (DirectPrinterData.OnlinePrinterStatus) and the
// print-method information classes report. Compiled here, the lowest assembly whose callers need it.
namespace PrintEngine.PrinterServices
{
    public enum PrinterStatus
    {
        NotAvailable,
        Offline,
        NormalOtherMedia,
        Error
    }
}
