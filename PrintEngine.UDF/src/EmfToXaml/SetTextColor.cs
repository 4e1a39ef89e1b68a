using System;
using System.Drawing;
using static EmfToXaml.Interop.GDI32;

namespace EmfToXaml
{
    /// <summary>
    /// Emf record set text color enclose
    /// </summary>
    public class SetTextColor : EmfMetaRecord
    {

        private Color _color;

        internal SetTextColor(EMRSETTEXTCOLOR record)
        {
            // The colour value is reinterpreted bit for bit as a signed value, high bit included.
            this._color = ColorTranslator.FromWin32(unchecked((int)record.crColor));
        }

        internal override void ChangeContext()
        {
            base.ChangeContext();
            base.NewContext();
            // Later text records take their colour from the shared context.
            Context._textColor = this.Color;
        }

        /// <summary>
        /// Gets the color of the textcolor.
        /// </summary>
        public Color Color
        {
            get { return this._color; }
        }
    }
}
