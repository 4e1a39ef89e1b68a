using System;
using System.Linq;
using static EmfToXaml.Interop.GDI32;

namespace EmfToXaml
{
    /// <summary>
    /// Select a palette from the GDI object table.
    /// </summary>
    public class SelectPalette : EmfMetaRecord
    {

        private int _paletteIndex;

        /// <summary>
        /// Initializes a new instance of the SelectPalette class.
        /// </summary>
        /// <param name="record">A select palette record.</param>
        internal SelectPalette(EMRSELECTPALETTE record)
        {
            // Values with the high bit set cannot fit an int and become 0, which ChangeContext
            // ignores.
            if (record.ihPal <= 0x7FFFFFFF)
            {
                this._paletteIndex = Convert.ToInt32(record.ihPal);
            }
            else
            {
                this._paletteIndex = 0;
            }
        }

        internal override void ChangeContext()
        {
            // The index is bounded by Objects.Count but read from Palettes, so both lists must
            // stay at least as long for this lookup not to throw.
            if (PaletteIndex > 0 && PaletteIndex <= Context.Objects.Count)
            {
                // The base context steps run only when a palette is actually selected.
                base.ChangeContext();
                base.NewContext();
                Context._currentPalette = Context.Palettes[PaletteIndex - 1];
                Context._currentObject = Context._currentPalette;
            }
        }

        /// <summary>
        /// Gets the index into the EMF objects table.
        /// </summary>
        public int PaletteIndex
        {
            get { return this._paletteIndex; }
        }
    }
}
