/*
 * Bundles four raw byte arrays passed to the constructor and exposes them through get-only
 * properties; the arrays are kept by reference, so later changes to a caller's array show through
 * here.
 */
namespace PrintEngine.Common.Framework.DiscoveryAndCommunication
{
    public class CabBidiData
    {
        public CabBidiData(byte[] printerStatus, byte[] cellData, byte[] cutterPeripheral, byte[] firmwareVersion )
        {
            PrinterStatus = printerStatus;
            CellData = cellData;
            CutterPeripheral = cutterPeripheral;
            FirmwareVersion = firmwareVersion;
        }

        public byte[] PrinterStatus { get; }
        public byte[] CellData { get; }
        public byte[] CutterPeripheral { get; }
        public byte[] FirmwareVersion { get; }
     }
}
