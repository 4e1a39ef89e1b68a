using System.Drawing;
using static EmfToXaml.Interop.GDI32;

namespace EmfToXaml
{
    /// <summary>
    /// SetWindowExtEx record.
    /// </summary>
    public class SetWindowExtEx : EmfMetaRecord
    {

        private Size _extent;

        internal SetWindowExtEx(EMRSETVIEWPORTEXTEX record)
        {
            this._extent = new Size(record.szlExtent.cx, record.szlExtent.cy);
        }

        internal override void ChangeContext()
        {
            base.ChangeContext();
            base.NewContext();
            // The extent is replaced: a current width of 200 set to 100 gives 100.
            Context._windowExtent.Width = this.Extent.Width;
            Context._windowExtent.Height = this.Extent.Height;
            Context.ComputeScaleFactors();
        }

        /// <summary>
        /// Reset with a new size
        /// </summary>
        /// <param name="newSize">New size</param>
        public void Reset(Size newSize)
        {
            // Reset changes only this record's extent; it has no effect on the context until
            // ChangeContext runs.
            this._extent = newSize;
        }

        /// <summary>
        /// Gets the Extent in logical units.
        /// </summary>
        public Size Extent
        {
            get { return this._extent; }
        }
    }
}
