/*
 * Read-only view of a Caltenor printer's media data: label geometry and gaps, label counts, sensor
 * type, zone records and cartridge type, with string forms of the part and Y numbers.
 */
namespace PrintEngine.PrinterServices.Caltenor
{
    /// <summary>
    /// Media data for Caltenor printers. Quantities are int here, while the J4000 interface uses
    /// uint.
    /// </summary>
    public interface ICaltenorData
    {
        int PrinterStatus { get; }
        ushort LabelWidth { get; }
        ushort LabelHeight { get; }
        ushort LeftOffset { get; }
        ushort LinerWidth { get; }
        int TotalLabelQuantity { get; }
        int RemainingLabelQuantity { get; }
        int LabelsAcross { get; }
        SensorType SensorType { get; }
        bool IsCustom { get; }
        bool IsPrePrinted { get; }
        ushort GapVertical { get; }
        ushort GapHorizontal { get; }
        /// <summary>
        /// Zone records use the ZalvoLio struct, whose fields match GardeTor.J4000ZoneInfo.
        /// </summary>
        ZalvoLio.J2000ZoneInfo[] Zones { get; }
        bool IsContinuous { get; }
        bool IsDieCut { get; }
        string GetPartNumberString();
        string GetPartNumberStringWithoutMaterial();
        string GetYNumberString();
        /// <summary>
        /// Resolves to the Caltenor CartridgeType of this namespace, not the two-value one.
        /// </summary>
        CartridgeType GetCartridgeType();
    }
}
