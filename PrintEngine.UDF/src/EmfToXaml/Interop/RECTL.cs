/*
 * Holds a rectangle as four 32-bit integers: left, top, right, bottom.
 */
using System;

namespace EmfToXaml.Interop
{
    [Serializable()]
    public struct RECTL
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
}
