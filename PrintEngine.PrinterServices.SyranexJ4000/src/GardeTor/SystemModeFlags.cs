using System;

// ReSharper disable once CheckNamespace
namespace GardeTor
{
    //************************************************************************************************
    //**             1    Type of Cutter System Loaded onto printer (YMC=0/YMKY=1)
    //**             2    No Unpresent after cut (cuts media after each label print)
    //**             4    Enable Lid Switch 
    //**             8    Enable End-of-roll detection
    //**            16    Do Init Feed on POR
    //**            32    Do Immediate Cut on 1st TOF edge
    //**            64    DoExtendedPresent on lid opening.  No unpresent when lid closes and label is not cleared
    //**           128    Supress Alignment Needed flag
    //**
    /// <summary>
    /// BitField enumeration of the various modes that the printer can operate.
    /// Multiple modes can be enabled at the same time so we need a bitfield.
    /// </summary>
    [Flags]
    public enum SystemModeFlags : byte
    {
        // 0x01: (YMC=0/YMKY=1)
        CutterSystem = 0x01,

        // 0x02:
        NoUnpresentAfterCut = 0x02,

        // 0x04:
        EnableLidSwitch = 0x04,

        // 0x08
        EnableEndOfRollDetection = 0x08,

        // 0x10
        InitFeedOnPOR = 0x10,

        // 0x20:
        DoCutOnFirstTOFEdge = 0x20,

        // 0x40:
        DoExtendedPresentOnCoverOpen = 0x40,

        // 0x80:
        SuppressAlignmentNeededFlag = 0x80,
    }
}
