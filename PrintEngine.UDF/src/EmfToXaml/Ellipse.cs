using System.Drawing;
using static EmfToXaml.Interop.GDI32;

namespace EmfToXaml
{
    /// <summary>
    /// An EMF ellipse, drawn with the current pen and filled with the current brush.
    /// </summary>
    public class Ellipse : EmfMetaRecord
    {
        private Rectangle _box;

        internal Ellipse(EMRELLIPSE record)
        {
            this._box = Rectangle.FromLTRB(record.rclBox.left, record.rclBox.top, record.rclBox.right, record.rclBox.bottom);
        }

        /// <summary>
        /// Gets the bounding rectangle in logical units.
        /// </summary>
        public Rectangle Box
        {
            get { return this._box; }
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
