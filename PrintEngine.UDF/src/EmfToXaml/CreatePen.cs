using static EmfToXaml.Interop.GDI32;

namespace EmfToXaml
{
    /// <summary>
    /// Creates a logical pen and stores it in the object table.
    /// </summary>
    public class CreatePen : EmfMetaRecord
    {
        private LogicalPen _pen;
        private int _penIndex;

        internal CreatePen(EMRCREATEPEN record)
        {
            this._penIndex = (int)record.ihPen;
            this._pen = new LogicalPen(record.lopn);
        }

        internal override void ChangeContext()
        {
            base.ChangeContext();
            base.NewContext();
            Context.Objects.AddObject(this.Pen);
        }

        /// <summary>
        /// Gets the index of the pen in the EMF object table.
        /// </summary>
        public int PenIndex
        {
            get { return this._penIndex; }
        }

        /// <summary>
        /// Gets the pen.
        /// </summary>
        public LogicalPen Pen
        {
            get { return this._pen; }
        }
    }
}
