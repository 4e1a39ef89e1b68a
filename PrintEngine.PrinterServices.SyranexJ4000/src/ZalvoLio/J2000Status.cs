using System;
using System.Runtime.InteropServices;
using GardeTor;

// ReSharper disable once CheckNamespace
namespace ZalvoLio
{
    /// <summary>
    /// Binary status record read from the printer, laid out field by field with no padding (Pack =
    /// 1), so field order and sizes must match the bytes the printer sends. Adding, removing or
    /// reordering a field shifts every later field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct J2000Status
    {
        // Section A
        // THIS VALUE NEEDS TO STAY AS FIRST ELEMENT
        public byte StartChar;
        /// <summary>
        /// Byte count of the message as reported by the printer.
        /// </summary>
        public byte NumMesgBytes;
        /// <summary>
        /// Marshalled as a char field, so its width follows the struct's default character set
        /// rather than being fixed at one byte.
        /// </summary>
        public char RecordType;
        public byte RecordNum;
        /// <summary>
        /// Fixed 16-element array; when marshalling back to native, the array must hold 16 elements
        /// or marshalling fails.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public char[] VersionDate;                // Version date, starts with "2003.04.30 nn"
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public char[] ChecksumFW;                 // Firmware checksum
        public byte PGAVersion;                   // 0 or 1, differs for controller cards
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public char[] USBSerialNum;               // 8 nibbles string "0500AA , PG1.2 = AA"
        public byte ModelNumber;                  // 32= LX1000 Serial
        public byte OEMID;                        // System OEM ID: 0xE7 = Syranex
        /// <summary>
        /// One byte of SystemModeFlags bits; several modes can be set at once.
        /// </summary>
        public SystemModeFlags SystemMode;
        public byte CartridgeType;                // 1=YMC, 2=KCMY 
        public char SystemStatus;                 // 0=logoff ; 1=logon ; A=positioning
        /// <summary>
        /// Three raw error bytes; they are not converted to ErrorFlags here.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] ErrorFlag;
        public TOFSensorTypeSelect TOFSensorMode;
        //       LX1000  data
        public PresentMode PresMode;
        public byte PresentDelay;                 // PresentationDelay espondfms LX1000 only        
        // Section B 
        public sbyte TOFOffset;                    // -5.2mm 
        public sbyte HorzOffset;
        public sbyte PresentOffset;
        public sbyte CutterOffset;
        /// <summary>
        /// Factory offsets are unsigned two-byte values, unlike the signed one-byte user offsets
        /// above.
        /// </summary>
        public ushort FactoryTOFOffset;
        public ushort FactoryHorzOffset;
        public ushort FactoryPresentOffset;
        public ushort FactoryCutterOffset;
        public byte TOFSensorCal;
        public byte PaperOutCal;
        // Section C
        public byte PaperPresentFlag;              // high and low nibbles
        public byte ClampStatus;                   // cTaped roll i.e. 0 for inside; 2 for outside 
        public ushort CartridgeChanges;            // ;Cartridge Change Counter
        public ushort MonoCartridgeChanges;        // Does not include Black Head Align Scans
        public uint TotalPrints;
        public uint YellowSpits;
        public uint MagentaSpits;
        public uint CyanMonoSpits;
        // Section D
        public byte FeedSpeed;
        public byte PrintSpeed;
        public byte ReverseFeedSpeed;
        /// <summary>
        /// One byte of CartridgeStatus bits. The type is resolved through the GardeTor using
        /// directive.
        /// </summary>
        public CartridgeStatus CartridgeStatus;
        public ushort CartridgeChangePos;          // Distance (steps) to carriage loc for ink reservoir change
        public byte LogIDCart1;                    // Section D2
        public byte AlignNeededCart;
        // signed: 
        public byte AlignCMYKHorz;                 // X -1 in converted basic language
        public byte AlignCMYKVert;
        public byte AlignColorNearBidi;
        public byte AlignColorFarBidi;
        public byte AlignBlackBidi;
        public byte AlignSkew;
        public ushort CartridgeOEMID;              // Cartridge OEM ID
        public ushort CartridgeOEMIDAllowed;
        public byte HorizontalScanEnabled;
        public ushort HorizontalScanOffset;
        public ushort ScannedHorizontalOffset;
        public byte AmbientTemp;
        public byte HeadTemp;
        public byte HeadTSROffset;
        public byte HeadTSRValue;
        public byte CartridgeCurrent;
        public byte TOFSensorValue;
        public byte PaperOutValue;
        public byte AASensorValue;                 // Cover open sensor value
        public byte AASensorCal;                   // Cover open sensor calibrated value
        public ushort CapTimer;
        public byte PenIdleTime;
        public byte PresentCount;
        public byte JobStatus;
        public ushort EndOfRollCheckLength;        // in meters / 10
        public byte MaxTOFSearchDistance;          // in cm
        public byte NumLabelsPerWipe;
        /// <summary>
        /// Six reserved bytes that keep BdcStatus and the count at their fixed offsets.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] Filler;                      // 9-8-19 added bdc status and new media tag count 
        /// <summary>
        /// Raw byte that can be tested against BdcStatusBits.
        /// </summary>
        public byte BdcStatus;
        public ushort NewMediaTagValidatedCount;
        // Checksum and end character
        public byte Checksum;                      // Checksum of message
        /// <summary>
        /// Trailing marker byte; a record whose last byte differs is not a complete record.
        /// </summary>
        public byte EndChar;                       // Last byte of record, value = 0x55
        // End of the structure.
    };
}
