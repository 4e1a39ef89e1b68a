/*
 * Holds a size as two 16-bit signed shorts, cx then cy.
 */
using System;

namespace EmfToXaml.Interop
{
    [Serializable()]
    public struct SIZE
    {
        public short cx;
        public short cy;
    }
}
