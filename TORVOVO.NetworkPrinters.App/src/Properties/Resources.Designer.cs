// Written for the build: strongly typed access to the texts in Resources.resx.
namespace TORVOVO.NetworkPrinters.App.Properties
{
    using System.Globalization;
    using System.Resources;

    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal static ResourceManager ResourceManager =>
            resourceMan ??= new ResourceManager("TORVOVO.NetworkPrinters.App.Properties.Resources", typeof(Resources).Assembly);

        internal static CultureInfo Culture
        {
            get => resourceCulture;
            set => resourceCulture = value;
        }

        internal static string AddPrinter_Form_Bad_Printer_Name_Already_Exists => ResourceManager.GetString("AddPrinter_Form_Bad_Printer_Name_Already_Exists", resourceCulture);

        internal static string AddPrinter_Form_Bad_Printer_Name_Blank => ResourceManager.GetString("AddPrinter_Form_Bad_Printer_Name_Blank", resourceCulture);

        internal static string AddPrinter_Form_Bad_Printer_Name_Length => ResourceManager.GetString("AddPrinter_Form_Bad_Printer_Name_Length", resourceCulture);

        internal static string AddPrinter_Form_Bad_Printer_Name_Value => ResourceManager.GetString("AddPrinter_Form_Bad_Printer_Name_Value", resourceCulture);

        internal static string AddPrinter_Title => ResourceManager.GetString("AddPrinter_Title", resourceCulture);

        internal static string Downloading_Ellipses => ResourceManager.GetString("Downloading_Ellipses", resourceCulture);

        internal static string Failed_Ellipses => ResourceManager.GetString("Failed_Ellipses", resourceCulture);

        internal static string InstallingFirmwareI7500_Complete => ResourceManager.GetString("InstallingFirmwareI7500_Complete", resourceCulture);

        internal static string InstallingFirmware_Complete => ResourceManager.GetString("InstallingFirmware_Complete", resourceCulture);

        internal static string InstallingFirmware_DowngradeError => ResourceManager.GetString("InstallingFirmware_DowngradeError", resourceCulture);

        internal static string InstallingFirmware_ReportedUserErrorDisplayed => ResourceManager.GetString("InstallingFirmware_ReportedUserErrorDisplayed", resourceCulture);

        internal static string Installing_Ellipses => ResourceManager.GetString("Installing_Ellipses", resourceCulture);

        internal static string PrintersGrid_FirmwareVersion => ResourceManager.GetString("PrintersGrid_FirmwareVersion", resourceCulture);

        internal static string PrintersGrid_LabelLibrary => ResourceManager.GetString("PrintersGrid_LabelLibrary", resourceCulture);

        internal static string PrintersGrid_MoreActions => ResourceManager.GetString("PrintersGrid_MoreActions", resourceCulture);

        internal static string PrintersGrid_StatusCheck => ResourceManager.GetString("PrintersGrid_StatusCheck", resourceCulture);

        internal static string PrintersGrid_UpdateButton => ResourceManager.GetString("PrintersGrid_UpdateButton", resourceCulture);

        internal static string PrintersGrid_Updated => ResourceManager.GetString("PrintersGrid_Updated", resourceCulture);

        internal static string Prompt_ForgetPrinter => ResourceManager.GetString("Prompt_ForgetPrinter", resourceCulture);

        internal static string SavingFileToPath_Complete => ResourceManager.GetString("SavingFileToPath_Complete", resourceCulture);

        internal static string TestConnection_Failure => ResourceManager.GetString("TestConnection_Failure", resourceCulture);

        internal static string TestConnection_Failure_Bidi_Recovery_Message => ResourceManager.GetString("TestConnection_Failure_Bidi_Recovery_Message", resourceCulture);

        internal static string TestConnection_Failure_Reason_Bidi_Failure => ResourceManager.GetString("TestConnection_Failure_Reason_Bidi_Failure", resourceCulture);

        internal static string TestConnection_Failure_Reason_IPStatus => ResourceManager.GetString("TestConnection_Failure_Reason_IPStatus", resourceCulture);

        internal static string TestConnection_Failure_Reason_Unknown => ResourceManager.GetString("TestConnection_Failure_Reason_Unknown", resourceCulture);

        internal static string TestConnection_Failure_Recovery_Message => ResourceManager.GetString("TestConnection_Failure_Recovery_Message", resourceCulture);

        internal static string TestConnection_Success => ResourceManager.GetString("TestConnection_Success", resourceCulture);

        internal static string TimeWarning_FirmwareUpgradeTitle => ResourceManager.GetString("TimeWarning_FirmwareUpgradeTitle", resourceCulture);

        internal static string TimeWarning_FirmwareUpgradeWarningMessage => ResourceManager.GetString("TimeWarning_FirmwareUpgradeWarningMessage", resourceCulture);

        internal static string TimeWarning_LabelLibraryUpgradeTitle => ResourceManager.GetString("TimeWarning_LabelLibraryUpgradeTitle", resourceCulture);

        internal static string TimeWarning_LabelLibraryUpgradeWarningMessage => ResourceManager.GetString("TimeWarning_LabelLibraryUpgradeWarningMessage", resourceCulture);

        internal static string UpdateFailed_Cancel => ResourceManager.GetString("UpdateFailed_Cancel", resourceCulture);

        internal static string UpdateFailed_ProblemOccured => ResourceManager.GetString("UpdateFailed_ProblemOccured", resourceCulture);

        internal static string UpdateFailed_Retry => ResourceManager.GetString("UpdateFailed_Retry", resourceCulture);

        internal static string UpdateFailed_Title => ResourceManager.GetString("UpdateFailed_Title", resourceCulture);

        internal static string Update_ButtonDownloadOnly => ResourceManager.GetString("Update_ButtonDownloadOnly", resourceCulture);

        internal static string Update_FirmwareFile => ResourceManager.GetString("Update_FirmwareFile", resourceCulture);

        internal static string Update_LabelLibraryFile => ResourceManager.GetString("Update_LabelLibraryFile", resourceCulture);

        internal static string Update_PrinterUpdates => ResourceManager.GetString("Update_PrinterUpdates", resourceCulture);

        internal static string UpgradeSpinner_FirmwareDownloadInProgress => ResourceManager.GetString("UpgradeSpinner_FirmwareDownloadInProgress", resourceCulture);

        internal static string UpgradeSpinner_FirmwareUpdate => ResourceManager.GetString("UpgradeSpinner_FirmwareUpdate", resourceCulture);

        internal static string UpgradeSpinner_LabelLibraryDownloadInProgress => ResourceManager.GetString("UpgradeSpinner_LabelLibraryDownloadInProgress", resourceCulture);

        internal static string UpgradeSpinner_LabelLibraryUpdate => ResourceManager.GetString("UpgradeSpinner_LabelLibraryUpdate", resourceCulture);

        internal static string VersionUnknown => ResourceManager.GetString("VersionUnknown", resourceCulture);
    }
}
