using System;
using System.Runtime.InteropServices;

// ReSharper disable once CheckNamespace
namespace GardeTor
{
    /// <summary>
    /// Status record for the second printer family. The fields are packed with no padding and in a
    /// different order from J2000Status, so the two records cannot share offsets.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct J4000Status
    {
        #region A

        public byte StartChar;          // THIS VALUE NEEDS TO STAY AS FIRST ELEMENT
        public byte NumMesgBytes;
        public char RecordType;
        public byte RecordNum;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public char[] VersionDate;      // Version date, starts with "2003.04.30 nn"
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public char[] ChecksumFW;       // Firmware checksum
        public byte PGAVersion;         // 0 or 1, differs for controller cards
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] USBSerialNum;     // 8 nibbles string "0500AA , PG1.2 = AA"
        public byte ModelNumber;        // 32= LX1000 Serial
        public byte OEMID;              // System OEM ID: 0xE7 = Syranex

        public SystemModeFlags SystemMode;

        #endregion

        #region B

        public sbyte TOFOffset;         // -5.2mm 
        public sbyte HorzOffset;
        public sbyte PresentOffset;
        public sbyte CutterOffset;
        public ushort FactoryTOFOffset;
        public ushort FactoryHorzOffset;
        public ushort FactoryPresentOffset;
        public ushort FactoryCutterOffset;
        public byte TOFSensorCal;
        public byte PaperOutCal;

        #endregion

        /// <summary>
        /// Sits after section B here, unlike J2000Status, where it comes before.
        /// </summary>
        public TOFSensorTypeSelect TOFSensorMode;

        //       LX1000  data
        public PresentMode PresMode;

        public byte PresentDelay;                   // PresentationDelay espondfms LX1000 only
        public byte FeedSpeed;
        public byte PrintSpeed;
        public byte ReverseFeedSpeed;
        public ushort CartridgeChangePos;                   // Distance (steps) to carriage loc for ink reservoir change
        public byte AlignNeededCart;

        // signed: 
        public byte AlignColorNearBidi;             // X -1 in converted basic language
        public byte AlignColorFarBidi;

        public byte AlignBlackBidi;
        public byte AlignSkew;
        public ushort CartridgeOEMID;                   // Cartridge OEM ID
        public ushort CartridgeOEMIDAllowed;
        public byte HorizontalScanEnabled;
        public ushort HorizontalScanOffset;
        public ushort ScannedHorizontalOffset;
        public ushort CapTimer;
        public byte PenIdleTime;
        public byte PresentCount;
        public byte CutterMargin;
        public byte MaxTOFSearchDistance;           // in cm
        public byte NumLabelsPerWipe;

        #region C

        public byte FanOnTime;
        public byte MinLopCal;
        public byte MidLopCal;
        public byte MaxLopCal;

        #endregion

        public byte PrintFeedSystemCorrection;
        public ushort STMicroFirmVer;
        public byte PaperOutCheckDistance;   // 8/25/20 in cm (added to support LM400 and LV310 printers only)
        public byte HorizontalScanNumSkip;   // 8/25/20 (added to support LM400 and LV310 printers only)
        public byte PrintLengthFeedCorrection;   // This is used to adjust for print length error due to feed length variation per feed type due to media type (clay vs vinyl)
        /// <summary>
        /// Nine reserved bytes that keep the following fields at their fixed offsets.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
        public byte[] Filler;

        #region G

        public char SystemStatus;               // 0=logoff ; 1=logon ; A=positioning
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] ErrorFlag;
        public char CutterStatus;               // v2.51
        public byte CartridgeType;              // 1=YMC, 2=KCMY v2.51
        public CartridgeStatus CartridgeStatus;
        public ushort CartridgeChanges;                 // Cartridge Change Counter (does not include mono head changes)

        public ushort MonoCartridgeChanges;        // Mono counter is separate (it includes mono only for 4c system)
        // but is combined with mono counter for YMC system

        public uint TotalPrints;
        public uint YellowSpits;
        public uint MagentaSpits;
        public uint CyanMonoSpits;

        #endregion

        public byte AmbientTemp;
        public byte HeadTemp;
        public byte HeadTSROffset;
        public byte HeadTSRValue;
        public byte CartridgeCurrent;
        public byte PaperPresentFlag;            // high and low nibbles
        public byte PaperOutValue;


        public byte TOFSensorValue;
        public byte TOFSensorLow;     // added for diagnostics
        public byte TOFSensorHigh;    // added for diagnostics

        public byte AASensorValue;              // Cover open sensor value
        public byte AASensorCal;                // Cover open sensor calibrated value
        public byte JobStatus;
        public byte AlignSensorCal;
        public byte TestSpeedAvg;
        public byte TestPWMNominal;
        public byte TestPWMChange;
        public ushort CarrierPosition;
        public uint TotalNumPizzaWheelCuts;             // 8/27/18 to 4-29-19 Stopped using this unused setting and added other settings
        public ushort TotalNumPizzaWheelCutsSinceLastCleaning;  // to track pizza wheel usage for cutter cleanings
        public byte MediaTagNum;               // Number added here 8/27/18 to 4-29-19

        /// <summary>
        /// Three bytes forming a 24-bit count, range 0 to 16777215. Byte order is set by the
        /// printer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] InchesLeftOnMediaRoll;    // Supplies 0-24 bit value for inches left on media roll (used only with premium roll/tag)
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] FillerSectionB;            // Increased from 1 byte 8/27/18

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] STM32FirmwareDate;   // Date for STM32 firmware of printer in YYMMDD format
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] MacAddress;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] STM32Filler;


        /// <summary>
        /// The media tag data fields start here, repeating the layout of J4000RfidData but with
        /// zoneBits added.
        /// </summary>
        public ulong serialNumber;
        public byte dataValid;                      // 0=no datastrip, printer can still print but only in Manual Press 
        public byte tagDataRevision;
        public byte consumableType;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
        public byte[] partName;

        public uint yNumber;
        public ushort bNumber;
        public ushort dieNumber;
        public byte mediaType;
        public byte labelColorRed;
        public byte labelColorGreen;
        public byte labelColorBlue;
        public ushort labelHeight;
        public ushort labelWidth;
        public ushort vgap;
        public ushort hgap;
        public byte labelsAcross;
        /// <summary>
        /// Only the first zoneCount entries of zoneInfo apply.
        /// </summary>
        public byte zoneCount;      //  count of zone infos, zero=> no zone data was read
        /// <summary>
        /// This array has no MarshalAs size, so it does not map to a fixed block of bytes inside
        /// this packed record. Any fields after it cannot be read by a direct struct marshal.
        /// </summary>
        public J4000ZoneInfo[] zoneInfo;
        public byte zoneBits;
        public byte senseTypeBits;
        public ushort repeatSpacing;
        public ushort cutPosition;
        public ushort linerWidth;
        public ushort leftOffset;
        public uint totalQuantity;
        public uint remainingQuantity;

        #region F

        // Checksum and end character
        public byte Checksum;         // Checksum of message
        public byte EndChar;                    // Last byte of record, value = 0x55

        #endregion
    }
};
