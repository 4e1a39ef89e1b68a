using static EmfToXaml.Interop.GDI32;

namespace EmfToXaml
{
    /// <summary>
    /// Creates a logical palette, stores it in the object table and makes its entries the
    /// context's palettes.
    /// </summary>
    public class CreatePalette : EmfMetaRecord
    {
        private LogPalette _palette;
        private int _paletteIndex;

        internal CreatePalette(EMRCREATEPALETTE record)
        {
            this._paletteIndex = (int)record.ihPal;
            this._palette = new LogPalette(record.lgpl);
        }

        internal override void ChangeContext()
        {
            base.ChangeContext();
            base.NewContext();
            Context.Objects.AddObject(this.Palette);
            Context._palettes = new PalettesCollection(this.Palette.Entries);
        }

        /// <summary>
        /// Gets the index of the palette in the EMF object table.
        /// </summary>
        public int PaletteIndex
        {
            get { return this._paletteIndex; }
        }

        /// <summary>
        /// Gets the palette.
        /// </summary>
        public LogPalette Palette
        {
            get { return this._palette; }
        }
    }
}
