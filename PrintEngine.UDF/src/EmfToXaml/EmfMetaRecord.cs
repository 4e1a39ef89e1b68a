namespace EmfToXaml
{
    /// <summary>
    /// Base of every enhanced-metafile record. Each record carries the device context state
    /// (MetaFileContext) in force after it has been played.
    /// </summary>
    public class EmfMetaRecord
    {
        private MetaFileContext _context;

        internal EmfMetaRecord()
        {
        }

        /// <summary>
        /// Gets the device context state after this record.
        /// </summary>
        public MetaFileContext Context
        {
            get { return this._context; }
            internal set { this._context = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the record can be converted into an XAML primitive.
        /// </summary>
        public virtual bool IsConvertible
        {
            get { return false; }
        }

        /// <summary>
        /// Applies the record to the context handed on from the previous record.
        /// </summary>
        internal virtual void ChangeContext()
        {
            if (this._context == null)
            {
                this._context = new MetaFileContext();
            }
        }

        /// <summary>
        /// Gives this record its own copy of the context, so that its changes leave the
        /// previous record's state as it was.
        /// </summary>
        internal void NewContext()
        {
            this._context = this._context.Clone();
        }
    }
}
