/*
 * Read-only list of palette entries filled once from an array in the constructor. A null array
 * gives an empty collection.
 */
using System.Collections;

namespace EmfToXaml {
    public class PalettesCollection : ReadOnlyCollectionBase {
        internal PalettesCollection(PaletteEntry[] palettes) {
            if (palettes != null) {
                foreach (PaletteEntry pal in palettes) {
                    InnerList.Add(pal);
                }
            }
        }

        /// <summary>
        /// The cast restores the stored type; an index outside the list makes the underlying
        /// ArrayList throw ArgumentOutOfRangeException.
        /// </summary>
        public PaletteEntry this[int index] {
            get {
                return (PaletteEntry)InnerList[index];
            }
        }
    }
}
