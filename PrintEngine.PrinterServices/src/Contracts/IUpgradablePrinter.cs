// Written for the build: printers that take firmware and label-library packages (M811J, I3311, I4311), used by
// the network-printers application.
namespace PrintEngine.PrinterServices
{
    /// <summary>FW: a firmware package; YB: a label-library package.</summary>
    public enum UpgradeTypeEnum
    {
        FW,
        YB,
        Firmware = FW,
        LabelLibrary = YB
    }

    public interface IUpgradablePrinter : IPrinter
    {
        string PrinterName { get; set; }

        string Location { get; set; }

        string SerialNumber { get; set; }

        /// <summary>The last error met while upgrading.</summary>
        string LastError { get; set; }

        string FirmwareVersion { get; }

        string LabelLibraryVersion { get; }

        /// <summary>File dialog filter for firmware packages.</summary>
        string FWUpgradeFileType { get; set; }

        /// <summary>File dialog filter for label-library packages.</summary>
        string YBUpgradeFileType { get; set; }

        int PrinterDpi { get; }

        void SendUpgradePackage(string upgradePackage, UpgradeTypeEnum upgradeTypeEnum, bool isBcsUsbPrinter);

        bool IsOnlyAbleToUpdateLabelLibrary();

        bool IsOnlyAbleToUpdateFirmware();
    }
}
