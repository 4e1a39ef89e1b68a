/*
 * Wraps a native enhanced-metafile header and converts it once, at construction, into managed
 * values. Its bounds and frame rectangles go from left-top-right-bottom form into Rectangle
 * values, and its size field becomes an int. The three read-only properties return these stored
 * values.
 */
using System;
using System.Drawing;
using static EmfToXaml.Interop.GDI32;

namespace EmfToXaml {
    [Serializable]
    public class EnhMetafileHeader {
        private Rectangle _bounds;
        private Rectangle _frame;
        private int _size;
        ENHMETAHEADER header;

        internal EnhMetafileHeader(ENHMETAHEADER header) {
            this.header = header;
            // Rectangle.FromLTRB derives width and height as right minus left and bottom minus
            // top, so left 10 and right 110 give width 100.
            this._bounds = Rectangle.FromLTRB(header.rclBounds.left, header.rclBounds.top, header.rclBounds.right, header.rclBounds.bottom);
            this._frame = Rectangle.FromLTRB(header.rclFrame.left, header.rclFrame.top, header.rclFrame.right, header.rclFrame.bottom);
            // If nSize does not fit in an int, Convert.ToInt32 throws OverflowException instead of
            // wrapping.
            this._size = Convert.ToInt32(header.nSize);
        }

        public Rectangle Bounds {
            get {
                return this._bounds;
            }
        }
        public Rectangle Frame {
            get {
                return this._frame;
            }
        }
        public int Size {
            get {
                return this._size;
            }
        }
    }
}
