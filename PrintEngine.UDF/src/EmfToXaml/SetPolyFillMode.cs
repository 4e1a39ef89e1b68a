/*
 * Keeps the polygon fill mode read from the record's iMode field. When replayed after the base
 * context steps, it sets that mode as the shared context's current fill mode.
 */
using System;
using static EmfToXaml.Interop.GDI32;

namespace EmfToXaml
{
    /// <summary>
    /// Record PolyFillMode.
    /// </summary>
    public class SetPolyFillMode : EmfMetaRecord
    {

        private PolyFillMode _polyFillMode;

        internal SetPolyFillMode(EMRSELECTCLIPPATH record)
        {
            // The cast is unchecked, so a mode with no named member is stored as is.
            this._polyFillMode = (PolyFillMode)Enum.ToObject(typeof(PolyFillMode), record.iMode);
        }

        internal override void ChangeContext()
        {
            base.ChangeContext();
            base.NewContext();
            Context._polyFillMode = this.PolyFillMode;
        }

        public PolyFillMode PolyFillMode
        {
            get { return this._polyFillMode; }
        }
    }
}
