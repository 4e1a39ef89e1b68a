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
            // Convert.ToInt32 throws OverflowException if the colour value has the high bit set.
            this._color = ColorTranslator.FromWin32(Convert.ToInt32(record.crColor));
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
