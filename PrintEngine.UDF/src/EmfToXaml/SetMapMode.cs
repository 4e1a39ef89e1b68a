using System;
using static EmfToXaml.Interop.GDI32;

namespace EmfToXaml
{
    public class SetMapMode : EmfMetaRecord
    {

        private MapModes _mapMode;

        internal SetMapMode(EMRSELECTCLIPPATH record)
        {
            // Out-of-range mode numbers are kept as unnamed MapModes values rather than rejected.
            this._mapMode = (MapModes)Enum.ToObject(typeof(MapModes), record.iMode);
        }

        internal override void ChangeContext()
        {
            base.ChangeContext();
            base.NewContext();
            // Only the mode is stored here; no scale factors are recomputed at this point.
            Context._mapMode = this.MapMode;
        }

        /// <summary>
        /// Gets a value indicating whether the record can be converted into an XAML primitive.
        /// </summary>
        public override bool IsConvertible
        {
            get { return true; }
        }

        public MapModes MapMode
        {
            get { return this._mapMode; }
        }
    }
}
