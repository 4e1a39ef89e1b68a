/*
 * Copies a native logical palette into managed form. It keeps the version and wraps each of the
 * first palNumEntries native entries in a PaletteEntry.
 */
using System;
using static EmfToXaml.Interop.GDI32;

namespace EmfToXaml {
    public class LogPalette {
        private PaletteEntry[] _entries;
        private short _version;

        internal LogPalette(LOGPALETTE palette) {
            this._version = palette.palVersion;
            // The array length comes from palNumEntries, so a count of zero gives an empty array.
            // The loop reads palPalEntry by the same index, so that array must hold at least that
            // many items.
            this._entries = new PaletteEntry[palette.palNumEntries];

            for (int i = 0; i < this._entries.Length; i++) {
                this._entries[i] = new PaletteEntry(palette.palPalEntry[i]);
            }
        }

        public PaletteEntry[] Entries {
            get {
                return this._entries;
            }
        }

        public short Version {
            get {
                return this._version;
            }
        }
    }
}
