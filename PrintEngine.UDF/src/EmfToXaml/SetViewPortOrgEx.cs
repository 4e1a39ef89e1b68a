using System.Drawing;
using static EmfToXaml.Interop.GDI32;

namespace EmfToXaml
{
    /// <summary>
    /// SetViewPortOrgEx record.
    /// </summary>
    public class SetViewPortOrgEx : EmfMetaRecord
    {

        private Point _viewPortOrigin;

        internal SetViewPortOrgEx(EMRSETVIEWPORTORGEX record)
        {
            this._viewPortOrigin = new Point(record.ptlOrigin.x, record.ptlOrigin.y);
        }

        internal override void ChangeContext()
        {
            base.ChangeContext();
            base.NewContext();
            // The origin is replaced, like the extents.
            Context._viewPortOrigin = this.ViewPortOrigin;
            // Recomputed at once so records that follow use scale factors matching the new origin.
            Context.ComputeScaleFactors();
        }

        /// <summary>
        /// Gets the Viewport origin.
        /// </summary>
        public Point ViewPortOrigin
        {
            get { return this._viewPortOrigin; }
        }
    }
}
