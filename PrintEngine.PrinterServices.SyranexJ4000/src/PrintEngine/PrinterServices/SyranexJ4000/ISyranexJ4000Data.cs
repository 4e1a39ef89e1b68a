/*
 * Read-only view of J4000 media data: label geometry and gaps, label counts, sensor type, GardeTor
 * zone records and cartridge type, with string forms of the part and Y numbers.
 */
namespace PrintEngine.PrinterServices.SyranexJ4000
{
    public interface ISyranexJ4000Data
    {
        int PrinterStatus { get; }
        ushort LabelWidth { get; }
        ushort LabelHeight { get; }
        ushort LeftOffset { get; }
        ushort LinerWidth { get; }
        uint TotalLabelQuantity { get; }
        uint RemainingLabelQuantity { get; }
        int LabelsAcross { get; }
        SensorType SensorType { get; }
        bool IsCustom { get; }
        bool IsPrePrinted { get; }
        ushort GapVertical { get; }
        ushort GapHorizontal { get; }
        GardeTor.J4000ZoneInfo[] Zones { get; }
        bool IsContinuous { get; }
        bool IsDieCut { get; }
        string GetPartNumberString();
        string GetPartNumberStringWithoutMaterial();
        string GetYNumberString();
        /// <summary>
        /// Resolves to PrintEngine.PrinterServices.CartridgeType, which has only Unknown and
        /// StandardSyranex.
        /// </summary>
        CartridgeType GetCartridgeType();
    }
}
