/*
 * One zone of a label, with its size, offsets, printability and shape, in the same fields as
 * GardeTor.J4000ZoneInfo.
 */
using System;

namespace ZalvoLio
{
    public struct J2000ZoneInfo
    {
        public UInt16 height;
        public UInt16 width;
        public UInt16 vertOffset;
        public UInt16 horzOffset;
        public ZoneType type;           // Printable(1) or Non-Printable (2)
        public ShapeType shape;         // Rectangle(1) or Oval (2)
    }
}
