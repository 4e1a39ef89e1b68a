/*
 * Wraps one native palette entry, keeping its red, green and blue bytes and its flags. An opaque
 * Color is built from the three components once at construction.
 */
using System;
using System.Drawing;
using static EmfToXaml.Interop.GDI32;

namespace EmfToXaml {
    public class PaletteEntry {
        private byte _blue;
        private Color _entryColor;
        private PaletteEntryFlags _flags;
        private byte _green;
        private byte _red;

        internal PaletteEntry(PALETTEENTRY entry) {
            _red = entry.peRed;
            _green = entry.peGreen;
            _blue = entry.peBlue;
            // Enum.ToObject does not validate, so flag bits with no named member are kept as they
            // are.
            _flags = (PaletteEntryFlags)Enum.ToObject(typeof(PaletteEntryFlags), entry.peFlags);

            // The three-argument Color.FromArgb sets alpha to 255, so (255, 0, 0) gives opaque
            // red. It reads the properties backed by the fields set above, so this line must come
            // after them.
            _entryColor = Color.FromArgb(Red, Green, Blue);
        }

        public byte Blue {
            get {
                return this._blue;
            }
        }
        public Color EntryColor {
            get {
                return this._entryColor;
            }
        }
        public PaletteEntryFlags Flags {
            get {
                return this._flags;
            }
        }
        public byte Green {
            get {
                return this._green;
            }
        }
        public byte Red {
            get {
                return this._red;
            }
        }
    }
}
