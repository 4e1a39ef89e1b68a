/*
 * Managed layout of the raw status record that the printer returns as hex text; StatusHelper
 * copies those bytes straight into it with Marshal.PtrToStructure. Sequential layout with Pack = 1
 * places every field directly after the previous one without padding, so field order, types and
 * array sizes must match the record exactly. Marshal.SizeOf of this struct also sets the minimum
 * response length that GetStatus accepts.
 */
using System.Runtime.InteropServices;

namespace Status2000
{
    /// <summary>
    /// Raw status record reported by the printer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TorlafenStatus
    {
        public byte StartChar;
        public byte DataSize;
        /// <summary>
        /// With the default ANSI character set, each char field here marshals as a single byte, not
        /// two.
        /// </summary>
        public char RecordType;
        public byte RecordNumber;
        /// <summary>
        /// Fixed-size arrays are copied in place, so changing any SizeConst shifts every later
        /// field.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public char[] VersionDate;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public char[] ChecksumFW;
        public byte VersionPGA;
        public byte ModelNo;
        public byte OEMID;
        public char SystemStatus;
        /// <summary>
        /// Multi-byte fields are read in the machine's byte order.
        /// </summary>
        public ushort ErrorFlag;
        public byte TofSensorMode;
        /// <summary>
        /// PresentMode and MediaType are copied into the command that SetMediaType builds.
        /// </summary>
        public byte PresentMode;
        public byte MediaType;
        public byte PrintSpeed;
        public ushort TofDistance;
        public ushort PresentDistance;
        public ushort CutterDistance;
        public ushort HorizontalPosition;
        public byte PresentDelay;
        public byte PaperOutCalibration;
        public byte TofCalibration;
        public byte LoopCalMin;
        public byte LoopCalMid;
        public byte LoopCalMax;
        public byte TofStatus;
        public char CutterStatus;
        public byte TofSensorValue;
        public uint PrintsTotal;
        public byte TofSensorLow;
        public byte TofSensorHigh;
        public byte HPStatusFlag;
        public byte FanPWMOverride;
        public byte ErrFlagTwo;
        public byte HPErrorTwo;
        public char PrintHeadGap;
        public byte FanOnTime;
        public byte PresentCount;
        public byte PaperStatusFlag;
        public byte AlignmentFlag;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] TorlafenSerialNumber;
        public sbyte UserTOFOffset;
        public sbyte UserHorizontalOffset;
        public sbyte UserPresentOffset;
        public sbyte UserCutterOffset;
        public byte PHFLOv2;
        public byte PHFLOv3;
        public byte PHFLOv4;
        public byte RfidVersionNumber;
        public byte RfidStatus;
        /// <summary>
        /// Cartridge tag bytes decoded by BeldeRixData.ParseData, which reads 19 bytes from offset
        /// 0.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 19)]
        public byte[] RfidData;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] RfidTID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public byte[] Filler;
        public byte Checksum;
        public byte EndCharacter;
    }
}
