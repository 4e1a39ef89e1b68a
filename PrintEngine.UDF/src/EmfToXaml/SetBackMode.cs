using System;
using static EmfToXaml.Interop.GDI32;

namespace EmfToXaml
{
    public class SetBackMode : EmfMetaRecord
    {
        private BackModes _backMode;

        internal SetBackMode(EMRSELECTCLIPPATH record)
        {
            // Enum.ToObject does not validate, so an out-of-range mode is stored as an unnamed
            // BackModes value.
            this._backMode = (BackModes)Enum.ToObject(typeof(BackModes), record.iMode);
        }

        internal override void ChangeContext()
        {
            base.ChangeContext();
            base.NewContext();
            // The mode is copied into the shared state so later records read it from the context.
            Context._backMode = this._backMode;
        }

        /// <summary>
        /// Gets the background mode.
        /// </summary>
        public BackModes BackMode
        {
            get { return this._backMode; }
        }

        /// <summary>
        /// Gets a value indicating whether the record can be converted into an XAML primitive.
        /// </summary>
        public override bool IsConvertible
        {
            get { return true; }
        }
    }
}
