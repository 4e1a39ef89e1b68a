/*
 * Represents a pen in the drawing state, built from a native logical pen or by the factories for a
 * default black pen and a null pen. IsNull marks a pen that draws nothing. A null pen sets no
 * color, style or width, so those keep default values: Color.Empty, the enum's zero value and
 * point (0, 0).
 */
using System;
using System.Drawing;
using static EmfToXaml.Interop.GDI32;

namespace EmfToXaml {
    public class LogicalPen {
        private Color _color;
        private bool _isNull;
        private PenStyle _style;
        private Point _width;

        private LogicalPen() {
            this._isNull = false;
        }
        internal LogicalPen(LOGPEN pen) {
            this._isNull = false;
            this._style = (PenStyle)Enum.ToObject(typeof(PenStyle), pen.lopnStyle);
            this._color = ColorTranslator.FromWin32(pen.lopnColor);
            // In the Windows LOGPEN layout only x holds the width and y is unused; both are copied
            // as given.
            this._width = new Point(pen.lopnWidth.x, pen.lopnWidth.y);
        }

        public Color Color {
            get {
                return this._color;
            }
        }
        public bool IsNull {
            get {
                return this._isNull;
            }
        }
        public PenStyle Style {
            get {
                return this._style;
            }
        }
        public Point Width {
            get {
                return this._width;
            }
        }

        internal static LogicalPen CreateBlackPen() {
            LogicalPen p = new LogicalPen();
            p._color = Color.Black;
            p._style = PenStyle.Solid;
            // A width of (1, 1) gives a one-unit-wide solid black pen.
            p._width = new Point(1, 1);
            return p;
        }
        internal static LogicalPen CreateNullPen() {
            LogicalPen p = new LogicalPen();
            // Only this factory sets _isNull to true, and every other field is left at its
            // default.
            p._isNull = true;
            return p;
        }
    }
}
