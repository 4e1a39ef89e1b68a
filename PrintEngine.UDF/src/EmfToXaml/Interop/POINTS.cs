/*
 * Holds a point as two 16-bit signed shorts, x then y.
 */
using System;

namespace EmfToXaml.Interop
{
    [Serializable()]
    public struct POINTS
    {
        public short x;
        public short y;
    }
}
