using System.Drawing;
using static EmfToXaml.Interop.GDI32;

namespace EmfToXaml
{
    /// <summary>
    /// SetViewPortExtEx.
    /// </summary>
    public class SetViewPortExtEx : EmfMetaRecord
    {

        private Size _extent;

        internal SetViewPortExtEx(EMRSETVIEWPORTEXTEX record)
        {
            this._extent = new Size(record.szlExtent.cx, record.szlExtent.cy);
        }

        internal override void ChangeContext()
        {
            base.ChangeContext();
            base.NewContext();
            // The extent replaces the current value: two records of 100 and 50
            // give a width of 50.
            Context._viewPortExtent.Width = this.Extent.Width;
            Context._viewPortExtent.Height = this.Extent.Height;
            // Scale factors must be recomputed after both dimensions change, since they depend on
            // the new extent.
            Context.ComputeScaleFactors();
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
