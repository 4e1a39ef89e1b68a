using System;
using System.Runtime.InteropServices;

namespace ZalvoLio
{
    [Flags]
    public enum BdcStatusBits : byte
    {
        BDC_CONNECTED = 0x80, // 1000 0000
        BDC_TAG_FOUND = 0x40, // 0100 0000
        BDC_TAG_LOW = 0x08, // 0000 1000
        BDC_J2000_TAG = 0x04, // 0000 0100
        BDC_VALID_DATA = 0x02, // 0000 0010
        BDC_VALID_TID = 0x01, // 0000 0001
        BDC_NOT_CONNECTED = 0x00, // 0000 0000

        /// <summary>
        /// The combined flag is 0xC3, made of connected, tag found, valid data and valid TID;
        /// TAG_LOW and J2000_TAG are not part of it.
        /// </summary>
        BDC_TAG_VALID = (BDC_CONNECTED | BDC_TAG_FOUND | BDC_VALID_DATA | BDC_VALID_TID), // 1100 0011
        BDC_TAG_INVALID = (BDC_CONNECTED) // 1000 0000
    }

    [Flags]
    public enum CartridgeStatus : byte
    {
        PenInNoPen = 0x01, // 0000 0001
        PenCapped = 0x02, // 0000 0010
        PenInInstallPosition = 0x04, // 0000 0100
        PenDetectedAndGood = 0x08, // 0000 1000
        Busy = 0x10   // 0001 0000
    }

    /// <summary>
    /// The field order and sizes have to match the device bytes exactly, because Sequential layout
    /// is filled directly from the raw buffer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct J2000RfidData
    {
        public byte bdcStatusPacket;			// packet sent to PC - Bit 7 set - Bit 0 is T.I.D. Flag
        // bit zero is the only used bit at present.  Bit 0 set indicates ID of tag has been determined.
        public byte sohCharacter;				// packet has to start with a SOH character (0x01)
        public byte packetByteCount;			// number of bytes to follow.
        public byte bdcPacketType;				// specifically reading BDC data or other (0x02)
        public byte tagNumber;					// BDC board tag number.  Since there is only one per printer we are good with 0.
        public UInt64 serialNumber;				// the rolled down 64 bit ID which will become the new unique ID for consumable tags
        public byte dataValid;					// hopefully 0x81
        public byte tagDataRevision;			// at this time we are at revision 0x01
        public byte consumableType;				// used to tell us the type of BDC.  Unused at this time.

        /// <summary>
        /// ByValTStr reads 11 bytes inline, and the marshaller ends the string at the first null
        /// byte.
        /// </summary>
        [MarshalAsAttribute(UnmanagedType.ByValTStr, SizeConst = 11)]
        public string partName;				// M6-36-7423 - 11 bytes
        public uint yNumber;					// 8 digits, null terminated. This is the label.yn value
        public ushort bNumber;				// substrate B number.

        public ushort dieNumber;				// this currently is filled with BA 0057767  All die number data is stored in the spacer

        // next block of data is filled from the substrate tag
        public byte mediaType;				// media type
        public byte labelColorRed;				// RGB value of label color, for saying display name of black
        public byte labelColorGreen;
        public byte labelColorBlue;

        public ushort labelHeight;			// main thing we need is the label height
        public ushort labelWidth;				// and the label width

        public ushort vgap;					// vertical gap between labels
        public ushort hgap;					// horizontal gap between labels - if labels across is 1, will be 0

        public byte labelsAcross;				// the number horizontal labels - assuming all labels are spec'd the same
        public byte zoneCount;				// the number of variable data zones on the label 

        /// <summary>
        /// A fixed number of slots is always marshalled whatever zoneCount says.
        /// </summary>
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = J2000StatusConstants.MaxZoneCount)]
        public J2000ZoneInfo[] zoneInfo;

        /// <summary>
        /// The values listed here have to match the SensorType enum for the direct cast in
        /// ParseData to be meaningful.
        /// </summary>
        public byte senseTypeBits;  /*
									 * 0x00 = stripe
									 * 0x01 = edge notch
									 * 0x02 = center notch
									 * 0x03 = gap
									 * 0x04 = round notch hole
									 * 0x05 = hold punch hole
									 * 0x06 = square notch
									 * 0x07 = continuous
									 * 0x08 = eject stripe
									 * 0x09 = extinct stripe
									 * gap/rnotch/hpunch/squarenotch/continuous are undetectable gap sensemodes.
									 */

        //   the below are legacy - none of this supported in V6.4 or so at this time.
        public ushort repeatSpacing;			// repeat spacing of the sense device, distance between the sense device and the cutter - in meters*10000
        public short edgeNotchPosToTOL;
        public ushort downwebEdgeNotchWidth;
        public short centerNotchPosToTOL;
        public ushort downwebCenterNotchWidth;
        public ushort gapPosFromLeftEdgeOfLiner;
        public short stripePosToTOL;
        public ushort downwebStripeWidth;
        public ushort stripePosFromLeftEdgeOfLiner;

        public ushort cutPosition;			// cut position in meters*10000
        public ushort linerWidth;				// liner/web width in mm*1000
        public ushort leftOffset;				// left offset in mm*1000, the right offset is too deep and would require another full-size struct or so.
        /// <summary>
        /// These are signed here, while the data object stores the quantities as uint.
        /// </summary>
        public Int32 totalQuantity;			// total amount of labels left on the piece of media
        public Int32 remainingQuantity;		// remaining labels, which will have to be dynamically updated on every label printed not on the consumable tag but maintained in the code.
        public ushort checkSum;				// checksum of the data
    };
}
