/*
 * Keeps the draw mode read from the record's iMode field. When replayed after the base context
 * steps, it sets that mode as the shared context's current draw mode.
 */
using System;
using static EmfToXaml.Interop.GDI32;

namespace EmfToXaml
{
    public class SetROP2 : EmfMetaRecord
    {

        private DrawModes _drawMode;

        internal SetROP2(EMRSELECTCLIPPATH record)
        {
            this._drawMode = (DrawModes)Enum.ToObject(typeof(DrawModes), record.iMode);
        }

        internal override void ChangeContext()
        {
            base.ChangeContext();
            base.NewContext();
            Context._drawMode = this.DrawMode;
        }

        public DrawModes DrawMode
        {
            get { return this._drawMode; }
        }
    }
}
