/*
 * Holds a size as two 32-bit signed integers, cx then cy.
 */
using System;

namespace EmfToXaml.Interop
{
    [Serializable()]
    public struct SIZEL
    {
        public int cx;
        public int cy;
    }
}
