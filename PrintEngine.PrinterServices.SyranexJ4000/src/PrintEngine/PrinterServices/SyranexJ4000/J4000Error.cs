/*
 * Error codes for a J4000 printer: conditions such as no printer, status or tags come first, then
 * one member for each ErrorFlags bit, in the same order.
 */
namespace PrintEngine.PrinterServices.SyranexJ4000
{
    public enum J4000Error
    {
        None = 0,
        Unknown,
        NoPrinter,
        NoStatus,
        NoCartridge,
        AlignmentNeeded,
        NoTags,
        MultipleTags,
        ProgrammingFailed,
        ModuleNotConnected,
        TagLocked,
        WriteAddressError,
        /// <summary>
        /// From here values count up by one, with PaperOut at 12, rather than using the bit values
        /// of ErrorFlags.
        /// </summary>
        PaperOut,
        InkLow,
        TofEdgeSensingError,
        LifterSystemError,
        CarrierStall,
        CoverIsOpen,
        PenTypeError,
        FeedStall,
        CarrierServoError,
        NotUsedErrorBit,
        PenDataError,
        PrintImageOutOfBounds,
        AmbientTempOutOfRange,
        PenShort,
        ModelNumberError,
        BufferOverrunError,
    }
}
