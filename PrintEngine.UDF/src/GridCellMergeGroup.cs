/*
 * Describes a rectangle of merged cells by its top-left root cell and its row and column spans.
 */
namespace PrintEngine.UDF
{
    public class GridCellMergeGroup
    {
        public GridCell RootCell { get; private set; }

        public int RowSpan { get; private set; }

        public int ColSpan { get; private set; }

        public int StartCol => RootCell.ColumnIndex;

        public int EndCol => (RootCell.ColumnIndex + ColSpan - 1);

        public int StartRow => RootCell.RowIndex;

        public int EndRow => (RootCell.RowIndex + RowSpan - 1);

        /// <summary>
        /// The spans are fixed here from the root's current position; for example, a root in column
        /// 1 with endCol 3 gives ColSpan 3. The start and end properties then follow the root's
        /// indexes.
        /// </summary>
        public GridCellMergeGroup(GridCell rootCell, int endCol, int endRow)
        {
            RootCell = rootCell;
            RowSpan = endRow - rootCell.RowIndex + 1;
            ColSpan = endCol - rootCell.ColumnIndex + 1;
        }

        public bool HasRow(int row)
        {
            return (row >= StartRow) && !(row > EndRow);
        }

        public bool HasColumn(int column)
        {
            return (column >= StartCol) && !(column > EndCol);
        }
    }
}
