using System;

// ReSharper disable once CheckNamespace
namespace GardeTor
{
    /// <summary>
    /// One label zone on the media tag; the same shape as J2000ZoneInfo but a distinct type.
    /// </summary>
    public struct J4000ZoneInfo
    {
        public UInt16 height;
        public UInt16 width;
        public UInt16 vertOffset;
        public UInt16 horzOffset;
        public ZoneType type;           // Printable(1) or Non-Printable (2)
        public ShapeType shape;         // Rectangle(1) or Oval (2)
    }
}
