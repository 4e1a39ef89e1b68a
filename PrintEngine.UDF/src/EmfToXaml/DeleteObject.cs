using static EmfToXaml.Interop.GDI32;

namespace EmfToXaml
{
    /// <summary>
    /// Deletes an object from the object table.
    /// </summary>
    public class DeleteObject : EmfMetaRecord
    {
        private int _objectIndex;

        internal DeleteObject(EMRSELECTOBJECT record)
        {
            // Stock objects (high bit set) are never in the table and cannot be deleted.
            if ((record.ihObject & 0x80000000) == 0)
            {
                this._objectIndex = (int)record.ihObject;
            }
        }

        internal override void ChangeContext()
        {
            base.ChangeContext();
            if (ObjectIndex > 0 && ObjectIndex <= Context.Objects.Count && Context.Objects[ObjectIndex - 1] != null)
            {
                base.NewContext();
                Context.Objects.RemoveObject(Context.Objects[ObjectIndex - 1]);
            }
        }

        /// <summary>
        /// Gets the index into the EMF objects table.
        /// </summary>
        public int ObjectIndex
        {
            get { return this._objectIndex; }
        }
    }
}
