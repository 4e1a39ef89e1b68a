using System;
using System.Runtime.InteropServices;

// ReSharper disable once CheckNamespace
namespace GardeTor
{
    /// <summary>
    /// Media tag data. Unlike the zone block in J4000Status, it has no zoneBits field.
    /// </summary>
    public struct J4000RfidData
    {
        public UInt64 serialNumber;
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
        public byte zoneCount;              //  count of zone infos, zero=> no zone data was read
        /// <summary>
        /// No fixed marshal size. Use zoneCount rather than the array length to decide how many
        /// zones apply.
        /// </summary>
        public J4000ZoneInfo[] zoneInfo;
        public byte senseTypeBits;
        public ushort repeatSpacing;
        public ushort cutPosition;
        public ushort linerWidth;
        public ushort leftOffset;
        public uint totalQuantity;
        public uint remainingQuantity;
    };
}
