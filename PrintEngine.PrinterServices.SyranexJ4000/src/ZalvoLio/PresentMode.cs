using System;

namespace ZalvoLio
{
    // BitField enumeration of the various modes that the printer can operate.
    // Multiple modes can be enabled at the same time so we need a bitfield.
    [Flags]
    public enum PresentMode : byte
    {
        // "Non present mode"
        NonPresentMode = 0x00,

        // bit 0x01
        PresentAfterNoActivity = 0x01,

        // bit 0x02
        PresentBetweenEveryLabel = 0x02,

        // bit 0x04
        CutAfterEveryPrintNoPresent = 0x04,

        // bit 0x08
        WaitForFeedButtonAfterPresent = 0x08,

        // bit 0x10
        PresentOnFeedButtonPressed = 0x10,

        // bit 0x20
        FeedLengthOfLabelAfterPresent = 0x20,

        // bit 0x40
        PresentOnCount = 0x40,

        // bit 0x80
        EnableCutter = 0x80,

        // set all bits to do a bitwise and with checked value
        NoChange = 0xFF,
    }
}
