/*
 * Wraps an EMF select-object record and, when replayed, updates the shared Context's current
 * brush, pen, palette or selected object. The constructor splits the handle value: with the high
 * bit set it names a stock object, kept as a StockObjectType with index 0; otherwise the value
 * becomes a one-based index into Context.Objects. ChangeContext runs the base context steps first,
 * then applies any stock object, then any table entry.
 */
using System;
using System.Linq;
using static EmfToXaml.Interop.GDI32;

namespace EmfToXaml
{
    /// <summary>
    /// Select an object from the GDI object table.
    /// </summary>
    public class SelectObject : EmfMetaRecord
    {

        private int _objectIndex;
        private StockObjectType type = StockObjectType.None;

        /// <summary>
        /// Initializes a new instance of the SelectObject class.
        /// </summary>
        /// <param name="record">A select object record.</param>
        internal SelectObject(EMRSELECTOBJECT record)
        {
            // The high bit marks a stock object, and the remaining 31 bits are its id; for
            // example, 0x80000005 gives id 5.
            if ((record.ihObject & 0x80000000) == 0x80000000)
            {
                uint id = record.ihObject & 0x7FFFFFFF;

                Interop.GDI32.GetStockObject(id);
                // Enum.ToObject does not check the id, so an id with no named member is still
                // stored.
                type = (StockObjectType)Enum.ToObject(typeof(StockObjectType), id);
                // Index 0 makes the table lookup in ChangeContext do nothing.
                this._objectIndex = 0;
            }
            else
            {
                // Below the high bit the value fits in an int, so the conversion cannot overflow.
                this._objectIndex = Convert.ToInt32(record.ihObject);
            }
        }

        internal override void ChangeContext()
        {
            base.ChangeContext();
            base.NewContext();

            if (type != StockObjectType.None)
            {
                switch (type)
                {
                    case StockObjectType.HollowBrush:
                        // This is a reference comparison, so the selected object is cleared only
                        // when it is the brush being dropped.
                        if(Context._currentObject == Context._currentBrush)
                        {
                            Context._currentObject = null;
                        }
                            Context._currentBrush = null;
                        break;
                    case StockObjectType.BlackPen:
                        Context._currentPen = LogicalPen.CreateBlackPen();
                        break;
                    case StockObjectType.NullPen:
                        Context._currentPen = LogicalPen.CreateNullPen();
                        break;
                    case StockObjectType.WhiteBrush:
                        Context._currentBrush = LogBrush.CreateWhiteBrush();
                        break;
                    case StockObjectType.WhitePen:
                        break;

                }
            }
            // The index is one-based: index 3 reads Objects[2]. Index 0, or one past Count,
            // selects nothing.
            if(ObjectIndex > 0 && ObjectIndex <= Context.Objects.Count)
            {
                object b = Context.Objects[ObjectIndex - 1];
                Context._currentObject = b;
                // The checks are separate, so the entry always becomes the current object. Only
                // the brush, pen or palette slot matching its type is replaced.
                if (b is LogBrush)
                {
                    Context._currentBrush = (LogBrush)b;
                }
                if (b is LogicalPen)
                {
                    Context._currentPen = (LogicalPen)b;
                }
                if (b is PaletteEntry)
                {
                    Context._currentPalette = (PaletteEntry)b;
                }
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
