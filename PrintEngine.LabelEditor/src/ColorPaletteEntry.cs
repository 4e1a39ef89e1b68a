using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Represents an entry into the color palette database.
    /// </summary>
    public class ColorPaletteEntry
    {
        /// <summary>
        /// Identifies the palette; the custom palette is the entry whose Id equals
        /// ColorPaletteEntryDatabase.CUSTOMCOLORSPALETTEID.
        /// </summary>
        public Guid Id { get; set; }
        public List<Color> Colors { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">Color palette ID</param>
        /// <param name="colors">Colors in the color palette</param>
        public ColorPaletteEntry(Guid id, List<Color> colors)
        {
            Id = id;
            // The list is stored as passed, not copied, so later changes by the caller show up in
            // this entry.
            Colors = colors;
        }
    }
}
