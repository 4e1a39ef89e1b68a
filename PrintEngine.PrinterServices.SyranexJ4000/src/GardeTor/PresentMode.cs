using System;

// ReSharper disable once CheckNamespace
namespace GardeTor
{
    // BitField enumeration of the various modes that the printer can operate.
    // Multiple modes can be enabled at the same time so we need a bitfield.
    [Flags]
    public enum PresentMode : byte
    {
        // 0x00
        // "Non present mode"
        NonPresentMode = 0x00,

        // 0x01
        PresentAfterNoActivity = 0x01,

        // 0x02
        PresentBetweenEveryLabel = 0x02,

        // 0x04
        CutAfterEveryPrintNoPresent = 0x04,

        // 0x08
        WaitForFeedButtonAfterPresent = 0x08,

        // 0x10
        PresentOnFeedButtonPressed = 0x10,

        // 0x20
        FeedLengthOfLabelAfterPresent = 0x20,

        // 0x40
        PresentOnCount = 0x40,

        // 0x80
        EnableCutter = 0x80,

        // set all bits to do a bitwise and with checked value
        NoChange = 0xFF,
    }
}
