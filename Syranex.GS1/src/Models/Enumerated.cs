namespace Syranex.GS1.Models
{
    /// <summary>Barcode symbology type</summary>
    public enum Gs1BarcodeType
    {
        /// <summary>GS1-128 (Code 128)</summary>
        Gs1_128,

        /// <summary>GS1 DataMatrix</summary>
        Gs1DataMatrix,

        /// <summary>GS1 QR Code</summary>
        Gs1QRCode,

        /// <summary>GS1 DataBar</summary>
        Gs1DataBar,

        /// <summary>GS1 DataBar Expanded</summary>
        Gs1DataBarExpanded,
    }

    /// <summary>Mode for building GS1 strings</summary>
    public enum Gs1StringBuildMode
    {
        /// <summary>Raw barcode data string (machine-readable)</summary>
        BarcodeData,
        /// <summary>Human readable string with parentheses</summary>
        HumanReadable,
    }

    /// <summary>Result status of parsing a GS1 string</summary>
    public enum Gs1StringParseStatus
    {
        /// <summary>Successfully parsed the entire string</summary>
        FullRead,
        /// <summary>Partially parsed - invalid element encountered mid-stream</summary>
        PartialRead,
        /// <summary>Input was not a GS1 string</summary>
        NotGs1String,
    }

    /// <summary>
    /// Display mode for multi-line HRI output.
    /// Standard: Uniform spacing after all AIs.
    /// Healthcare: Removes spaces for specific AIs to separate Containment from Payload.
    /// </summary>
    public enum Gs1HriSpacingMode
    {
        /// <summary>
        /// Standard spacing (Spaces after all AIs).
        /// </summary>
        Standard,

        /// <summary>
        /// Healthcare spacing (Removes spaces after (01),(8013),(8014),(8017),(8018),(8110),(8112)).
        /// </summary>
        Healthcare
    }
}
