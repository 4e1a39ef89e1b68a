/*
 * Keeps the window origin from the record's point. On replay it sets that origin on the shared
 * context and then recomputes the scale factors.
 */
using System.Drawing;
using static EmfToXaml.Interop.GDI32;

namespace EmfToXaml
{
    /// <summary>
    /// SetWindowOrgEx record.
    /// </summary>
    public class SetWindowOrgEx : EmfMetaRecord
    {

        private Point _windowOrigin;

        internal SetWindowOrgEx(EMRSETVIEWPORTORGEX record)
        {
            this._windowOrigin = new Point(record.ptlOrigin.x, record.ptlOrigin.y);
        }

        internal override void ChangeContext()
        {
            base.ChangeContext();
            base.NewContext();
            // The origin is replaced, not offset: a current origin of (10, 10) set to (5, 0) gives
            // (5, 0).
            Context._windowOrigin = this.WindowOrigin;
            Context.ComputeScaleFactors();
        }

        /// <summary>
        /// Gets the window origin.
        /// </summary>
        public Point WindowOrigin
        {
            get { return this._windowOrigin; }
        }
    }
}
