/*
 * Holds the drawing state gathered while reading a metafile. This covers colors and modes, the
 * selected pen, brush, palette and object, the window and viewport mapping, and the GDI object
 * table. Its internal fields are set by code within the assembly and exposed through read-only
 * properties. After the map mode or either extent changes, ComputeScaleFactors must run to refresh
 * the factors that map window units to viewport units. Clone gives a copy its own object table
 * while all other references stay shared with the original.
 */
using System;
using System.Collections;
using System.Drawing;

namespace EmfToXaml {
    [Serializable]
    public class MetaFileContext : ICloneable {
        internal Color _backColor;  // Current background color
        internal BackModes _backMode; // Current background mode
        /// <summary>
        /// A factor of 1 means no scaling until ComputeScaleFactors runs in an isotropic or
        /// anisotropic mode.
        /// </summary>
        internal float _scaleYFactor = 1; // current out-to-img scale factor

        internal LogBrush _currentBrush; // Brush selected in device context
        internal object _currentObject;

        internal PaletteEntry _currentPalette;  // currently selected PaletteEntry
        internal LogicalPen _currentPen; // Pen selected in device context
        internal DrawModes _drawMode; // Current drawing mode
        internal float _scaleXFactor = 1; // current out-to-img scale factor
        /// <summary>
        /// Extents start at zero, and the zero checks in ComputeScaleFactors then leave both
        /// factors at 1.
        /// </summary>
        internal Size _viewPortExtent = new Size(0, 0); // current viewport extents
        internal MapModes _mapMode; // Current mapping mode

        private ObjectsCollection _objects;
        internal PalettesCollection _palettes;  // contains ICollection of PaletteEntries
        internal PolyFillMode _polyFillMode;  // current polygon fill mode
        internal int _recordsSkipped;
        internal Size _windowExtent = new Size(0, 0); // current window extents
        internal Color _textColor;  // Current text color
        internal Point _viewPortOrigin; // output (x,y) coordinate of viewport origin
        internal Point _windowOrigin; // input (x,y) coordinate of window origin

        /// <summary>
        /// MemberwiseClone copies fields shallowly, so the brush, pen, palette collection and
        /// current object are shared with the copy. Only the object table is duplicated, so adds or
        /// removes on one context do not affect the other. If _objects was never created, the
        /// copy's stays null until first accessed.
        /// </summary>
        public MetaFileContext Clone() {
            MetaFileContext context = (MetaFileContext)this.MemberwiseClone();
            if (_objects != null) {
                context._objects = (ObjectsCollection)_objects.Clone();
            }
            return context;
        }

        /// <summary>
        /// Runs only in isotropic or anisotropic mode; other modes leave both factors unchanged.
        /// Each factor is viewport extent divided by window extent, so viewport width 800 over
        /// window width 400 gives 2. A zero window extent skips that division, and the previous
        /// factor stays.
        /// </summary>
        internal void ComputeScaleFactors() {
            if ((MapMode == MapModes.Anisotropic) || (MapMode == MapModes.Isotropic)) {
                if (this.WindowExtent.Width != 0) {
                    // The width is converted to float so the division keeps fractions; integer
                    // division would cut 800 / 300 down to 2.
                    _scaleXFactor = this.ViewPortExtent.Width / Convert.ToSingle(this.WindowExtent.Width);
                }
                if (this.WindowExtent.Height != 0) {
                    _scaleYFactor = this.ViewPortExtent.Height / Convert.ToSingle(this.WindowExtent.Height);
                }
                if (Single.IsNaN(_scaleXFactor)) {
                    _scaleXFactor = 1;
                }
                if (Single.IsNaN(_scaleYFactor)) {
                    _scaleYFactor = 1;
                }
            }
        }

        #region ICloneable Members

        /// <summary>
        /// Routes the untyped interface call to the typed Clone, so both return the same kind of
        /// copy.
        /// </summary>
        object ICloneable.Clone() {
            return this.Clone();
        }

        public Color BackColor {
            get {
                return this._backColor;
            }
        }

        public BackModes BackMode {
            get {
                return this._backMode;
            }
        }

        public LogBrush CurrentBrush {
            get {
                return this._currentBrush;
            }
        }

        public object CurrentObject {
            get {
                return this._currentObject;
            }
        }

        public PaletteEntry CurrentPalette {
            get {
                return this._currentPalette;
            }
        }

        public LogicalPen CurrentPen {
            get {
                return this._currentPen;
            }
        }

        public DrawModes DrawMode {
            get {
                return this._drawMode;
            }
        }

        public MapModes MapMode {
            get {
                return this._mapMode;
            }
        }

        /// <summary>
        /// Creates the object table lazily on first access, so this property never returns null.
        /// </summary>
        public ObjectsCollection Objects {
            get {
                if (_objects == null) {
                    _objects = new ObjectsCollection();
                }
                return this._objects;
            }
        }

        public PalettesCollection Palettes {
            get {
                // A null array makes PalettesCollection add nothing, so this yields an empty
                // collection.
                if (_palettes == null) {
                    _palettes = new PalettesCollection(null);
                }
                return this._palettes;
            }
        }

        public PolyFillMode PolyFillMode {
            get {
                return this._polyFillMode;
            }
        }

        public int RecordsSkipped {
            get {
                return this._recordsSkipped;
            }
        }

        /// <summary>
        /// Window-space lengths multiplied by this give viewport units, e.g. 50 × 2 = 100.
        /// </summary>
        public float ScaleXFactor {
            get {
                return this._scaleXFactor;
            }
        }

        public float ScaleYFactor {
            get {
                return this._scaleYFactor;
            }
        }

        public Color TextColor {
            get {
                return this._textColor;
            }
        }

        public Size ViewPortExtent {
            get {
                return this._viewPortExtent;
            }
        }

        public Point ViewPortOrigin {
            get {
                return this._viewPortOrigin;
            }
        }

        public Size WindowExtent {
            get {
                return this._windowExtent;
            }
        }
        #endregion

        public Point WindowOrigin {
            get {
                return this._windowOrigin;
            }
        }
    }
}
