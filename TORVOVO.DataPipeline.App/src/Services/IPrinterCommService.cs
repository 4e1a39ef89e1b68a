/*
 * Sends a local file to a named printer and returns a status with a message describing the
 * outcome.
 */
namespace TORVOVO.DataPipeline.App.Services;


public enum PrinterOperationStatus
{
    Success,
    PrinterNotFound,
    ConnectionError,
    InsufficientStorage,
    OperationFailed,
}

internal interface IPrinterCommService
{
    (PrinterOperationStatus Status, string Message) SendFileToPrinter(string printerName, string localFilePath);
}
