/*
 * Converts a native logical brush into style, hatch-style and color values. A private constructor
 * lets CreateWhiteBrush build a solid white brush with no native record behind it.
 */
using System;
using System.Drawing;
using static EmfToXaml.Interop.GDI32;

namespace EmfToXaml {
    public class LogBrush {
        private Color _color;
        private HatchStyles _hatchStyle;
        private BrushStyles _style;

        private LogBrush() { }
        internal LogBrush(LOGBRUSH32 brush) {
            _style = (BrushStyles)Enum.ToObject(typeof(BrushStyles), brush.lbStyle);
            _hatchStyle = (HatchStyles)Enum.ToObject(typeof(HatchStyles), brush.lbHatch);
            // The color is read only for hatched and solid brushes. Other styles leave Color as
            // the default empty value, so callers should check Style before relying on Color.
            if (_style == BrushStyles.Hatched || _style == BrushStyles.Solid) {
                // ColorTranslator.FromWin32 reads the value as 0x00BBGGRR, so 0x0000FF becomes
                // pure red.
                _color = ColorTranslator.FromWin32(brush.lbColor);
            }
        }

        public Color Color {
            get {
                return this._color;
            }
        }
        public HatchStyles HatchStyle {
            get {
                return this._hatchStyle;
            }
        }
        public BrushStyles Style {
            get {
                return this._style;
            }
        }

        /// <summary>
        /// HatchStyle is not set here and stays at the enum's zero value.
        /// </summary>
        internal static LogBrush CreateWhiteBrush() {
            LogBrush br = new LogBrush();
            br._color = Color.White;
            br._style = BrushStyles.Solid;
            return br;
        }
    }
}
