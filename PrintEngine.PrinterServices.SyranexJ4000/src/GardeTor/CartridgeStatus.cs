using System;

// ReSharper disable once CheckNamespace
namespace GardeTor
{
    /// <summary>
    /// Bits can combine. The value 0 means no bit is set.
    /// </summary>
    [Flags]
    public enum CartridgeStatus : byte
    {
        // BIT 0: Pen in but no pen pages
        PenInNoPen = 0x01,              // 0 = false

        // BIT 1: Pen is capped (in vertical position)
        PenCapped = 0x02,               // 0 = false

        // BIT 2: The pen is in the locked install/ replace position (as opposed to vertical cap position “A”) regardless of valid pen detected.
        PenInInstallPosition = 0x04,    // 0 = false

        // BIT 3: Pen detected and in bidi good ready position
        PenDetectedAndGood = 0x08,      // 0 = false

        // BIT 4: Pen cleaning in progress
        Busy = 0x10,                    // 0 = false
    }
}
