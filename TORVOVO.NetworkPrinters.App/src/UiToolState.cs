// Written for the build: the states of a printer row's update widgets (PrinterInfoModel.SetUpdateFwUiToolState).
namespace TORVOVO.NetworkPrinters.App
{
    public enum UiToolState
    {
        Initial_UpdateNotAvailable,
        Initial_UpdateAvailable,
        Downloading,
        Installing,
        Rebooting,
        Failed,
        FirmwareUpToDate
    }
}
