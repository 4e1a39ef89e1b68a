/*
 * Holds a point as two 32-bit signed integers, x then y.
 */
using System;

namespace EmfToXaml.Interop
{
    [Serializable()]
    public struct POINT
    {
        public int x;
        public int y;
    }
}
