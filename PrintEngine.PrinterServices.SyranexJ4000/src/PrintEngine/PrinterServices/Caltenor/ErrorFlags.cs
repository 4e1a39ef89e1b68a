namespace PrintEngine.PrinterServices.Caltenor
{
    /// <summary>
    /// Each error is one bit in a 16-bit field. Bits can combine, but the enum has no Flags
    /// attribute, so ToString shows the number for a combined value. The three raw ErrorFlag bytes
    /// must be assembled into this value first.
    /// </summary>
    public enum ErrorFlags
    {
        None                  = 0x00,  // No error has occurred
        PaperOut              = 0x01,  // Out of paper or liner detected by TOF Sensor
        InkLow                = 0x02,  // Black ink low flag, can not complete printing (4-color printer only)
        TofEdgeSensingError   = 0x04,  // TOF Sensor Reading Error, unable to find label or label edges.
        LifterSystemError     = 0x08,  // Lifter Motor Failure, not Checked at the moment.
        CarrierStall          = 0x10,  // Carrier motor stalled while running.
        CoverIsOpen           = 0x20,  // Lid is opened. 
        PenTypeError          = 0x40,  // Unsupported printhead (use KCMY Cartridge for YMC printer or vice versa.)
        FeedStall             = 0x80,  // All of Feed Motors Stall, May have media gathering beyond feed-wheel.
        CarrierServoError     = 0x100, // Carrier Motor Tachometer Error, not Checked at the moment.
        NotUsedErrorBit       = 0x200, 
        PenDataError          = 0x400, // Something Wrong in printhead data resistor clock lines.
        PrintImageOutOfBounds = 0x800, // Image exceeds/lays outside of label size.
        AmbientTempOutOfRange = 0x1000,// Temperature reaches below 64 degrees F or higher than 104 degrees F
        PenShort              = 0x2000,// Shorted printhead detected.
        ModelNumberError      = 0x4000,// The printer model number is corrupt or not set.
        BufferOverrunError    = 0x8000,// To many commands received too quickly over USB
    }
}
