using static EmfToXaml.Interop.GDI32;

namespace EmfToXaml
{
    /// <summary>
    /// Creates a logical brush and stores it in the object table.
    /// </summary>
    public class CreateBrushIndirect : EmfMetaRecord
    {
        private LogBrush _brush;
        private int _brushIndex;

        internal CreateBrushIndirect(EMRCREATEBRUSHINDIRECT record)
        {
            this._brushIndex = (int)record.ihBrush;
            this._brush = new LogBrush(record.lb);
        }

        internal override void ChangeContext()
        {
            base.ChangeContext();
            base.NewContext();
            Context.Objects.AddObject(this.Brush);
        }

        /// <summary>
        /// Gets the index of the brush in the EMF object table.
        /// </summary>
        public int BrushIndex
        {
            get { return this._brushIndex; }
        }

        /// <summary>
        /// Gets the brush.
        /// </summary>
        public LogBrush Brush
        {
            get { return this._brush; }
        }
    }
}
