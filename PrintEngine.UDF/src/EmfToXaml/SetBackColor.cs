using System;
using System.Drawing;
using static EmfToXaml.Interop.GDI32;

namespace EmfToXaml
{
    /// <summary>
    /// Enclose a set backgroud colord record.
    /// </summary>
    public class SetBackColor : EmfMetaRecord
    {
        private Color _color;

        internal SetBackColor(EMRSETTEXTCOLOR record)
        {
            // A colour with the high bit set is skipped and leaves the default Color, which is
            // empty rather than black.
            if(record.crColor <= 0x7FFFFFFF)
            {
                this._color = ColorTranslator.FromWin32(Convert.ToInt32(record.crColor));
            }
        }

        internal override void ChangeContext()
        {
            base.ChangeContext();
            base.NewContext();
            // This overwrites the shared background colour with whatever the constructor produced,
            // including the empty default.
            Context._backColor = this.Color;
        }

        /// <summary>
        /// Gets the background color.
        /// </summary>
        public Color Color
        {
            get { return this._color; }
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
