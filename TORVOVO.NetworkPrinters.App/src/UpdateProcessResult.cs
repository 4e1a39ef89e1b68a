// Written for the build: what the user chose in the update dialog, and what came of it (tracked in analytics).
// UpdatePrinter treats every name that holds "Abort" as a cancelled update.
namespace TORVOVO.NetworkPrinters.App
{
    public enum UpdateProcessResult
    {
        None,
        AbortUpdateDialog,
        AbortUpdateWarningMessageDialog,
        DownloadAndProgram,
        UseSavedDownloadAndProgram,
        DownloadAndSave,
        DownloadAndSaveVariant,
        UseSavedDownloadAndSaveForFirmware,
        BrowseSavedDownloadAndSaveForFirmware
    }

    /// <summary>The answer of the update-failed dialog.</summary>
    public enum UpdateDialogFailedResult
    {
        Cancel,
        Retry
    }
}
