using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace PrintEngine.UDF;

/// <summary>
/// The cell matrix behind a GridEntity (or behind a cell holding a nested grid): column widths
/// and row heights in inches, the cells (indexed column first, then row), merged cell groups,
/// row groups and the default border of the inner lines. Saved inside the grid entity.
/// </summary>
public class GridStructure : INotifyPropertyChanged
{
    private readonly List<List<GridCell>> _columns = new();
    private readonly List<GridCellMergeGroup> _mergeGroups = new();
    private ObservableCollection<double> _columnWidths = new();
    private ObservableCollection<double> _rowHeights = new();
    private readonly Ranges _rowGroups = new();
    private readonly GridEntity? _parentEntity;

    public event PropertyChangedEventHandler? PropertyChanged;

    public GridStructure(GridEntity parentEntity)
    {
        _parentEntity = parentEntity;
        ColumnBorderThickness = 0.01;
        RowBorderThickness = 0.01;
        ColumnBorderColor = Colors.Black;
        RowBorderColor = Colors.Black;
    }

    public GridStructure(GridCell parentCell)
        : this((GridEntity?)null)
    {
        ParentCell = parentCell;
    }

    /// <summary>The grid entity at the top of the nesting.</summary>
    public GridEntity? ParentEntity => _parentEntity ?? ParentCell?.Parent?.ParentEntity;

    /// <summary>The cell holding this structure, or null for the top structure.</summary>
    public GridCell? ParentCell { get; private set; }

    public ObservableCollection<double> ColumnWidths => _columnWidths;

    public ObservableCollection<double> RowHeights => _rowHeights;

    public int ColumnCount => _columnWidths.Count;

    public int RowCount => _rowHeights.Count;

    public double Width => _columnWidths.Sum();

    public double Height => _rowHeights.Sum();

    public IList<GridCellMergeGroup> MergeGroups => _mergeGroups;

    public Ranges RowGroups => _rowGroups;

    public double ColumnBorderThickness { get; set; }

    public double RowBorderThickness { get; set; }

    public Color ColumnBorderColor { get; set; }

    public Color RowBorderColor { get; set; }

    public GridCell this[int columnIndex, int rowIndex] => _columns[columnIndex][rowIndex];

    public int ColumnIndexOf(GridCell cell)
    {
        for (int col = 0; col < _columns.Count; col++)
        {
            if (_columns[col].Contains(cell))
                return col;
        }
        return -1;
    }

    public int RowIndexOf(GridCell cell)
    {
        foreach (var column in _columns)
        {
            int row = column.IndexOf(cell);
            if (row >= 0)
                return row;
        }
        return -1;
    }

    /// <summary>Adds a column of new cells at the right.</summary>
    public void AddColumn(double width)
    {
        var column = new List<GridCell>();
        for (int row = 0; row < RowCount; row++)
            column.Add(new GridCell { Parent = this });
        _columns.Add(column);
        _columnWidths.Add(width);
        OnPropertyChanged("ColumnWidths");
    }

    /// <summary>Adds a row of new cells at the bottom.</summary>
    public void AddRow(double height)
    {
        foreach (var column in _columns)
            column.Add(new GridCell { Parent = this });
        _rowHeights.Add(height);
        OnPropertyChanged("RowHeights");
    }

    /// <summary>Merges the cells of the columns and rows into one (the top-left cell).</summary>
    public GridCellMergeGroup AddMergeGroup(int startCol, int endCol, int startRow, int endRow)
    {
        var group = new GridCellMergeGroup(this[startCol, startRow], endCol, endRow);
        _mergeGroups.Add(group);
        return group;
    }

    /// <summary>Makes the rows start .. end one row group.</summary>
    public Ranges.ReadonlyRange DefineRowGroup(int startRow, int endRow)
    {
        return _rowGroups.Define(startRow, endRow);
    }

    /// <summary>Runs the action for every content cell, nested grids included.</summary>
    public void ProcessContentObjects(Action<GridCell> action)
    {
        foreach (var column in _columns)
        {
            foreach (var cell in column)
            {
                if (cell.IsParentCell)
                    cell.Structure.ProcessContentObjects(action);
                else
                    action(cell);
            }
        }
    }

    /// <summary>The entities of all cells, nested grids included.</summary>
    public IEnumerable<EntityBase> GetTotalContentObjects()
    {
        var result = new List<EntityBase>();
        ProcessContentObjects(cell =>
        {
            if (cell.LabelEntity != null)
                result.Add(cell.LabelEntity);
        });
        return result;
    }

    public bool ContainsEntity(EntityBase entity)
    {
        return _columns.Any(column => column.Any(cell => cell.ContainsEntity(entity)));
    }

    /// <summary>Scales the columns and rows and refits the cell contents.</summary>
    public void Resize(double horizontalFactor, double verticalFactor)
    {
        if (double.IsNaN(horizontalFactor) || double.IsInfinity(horizontalFactor))
            horizontalFactor = 1;
        if (double.IsNaN(verticalFactor) || double.IsInfinity(verticalFactor))
            verticalFactor = 1;

        for (int i = 0; i < _columnWidths.Count; i++)
            _columnWidths[i] *= horizontalFactor;
        for (int i = 0; i < _rowHeights.Count; i++)
            _rowHeights[i] *= verticalFactor;

        UpdateEntitiesBounds();
        OnPropertyChanged("ColumnWidths");
        OnPropertyChanged("RowHeights");
    }

    /// <summary>Places every cell's content in its cell.</summary>
    public void UpdateEntitiesBounds()
    {
        foreach (var column in _columns)
        {
            foreach (var cell in column)
                cell.UpdateEntityBounds();
        }
    }

    /// <summary>Fits the columns of a nested grid to the width of the cell holding it.</summary>
    public void UpdateColumnsDependencySource()
    {
        if (ParentCell?.Parent == null || ColumnCount == 0 || Width <= 0 || ParentCell.Parent.ColumnCount == 0)
            return;
        double factor = ParentCell.Bounds.Width / Width;
        if (Math.Abs(factor - 1) > 1e-9)
        {
            for (int i = 0; i < _columnWidths.Count; i++)
                _columnWidths[i] *= factor;
            OnPropertyChanged("ColumnWidths");
        }
    }

    /// <summary>Fits the rows of a nested grid to the height of the cell holding it.</summary>
    public void UpdateRowsDependencySource()
    {
        if (ParentCell?.Parent == null || RowCount == 0 || Height <= 0 || ParentCell.Parent.RowCount == 0 || !ParentCell.UpdateEmbeddedStructureHeight)
            return;
        double factor = ParentCell.Bounds.Height / Height;
        if (Math.Abs(factor - 1) > 1e-9)
        {
            for (int i = 0; i < _rowHeights.Count; i++)
                _rowHeights[i] *= factor;
            OnPropertyChanged("RowHeights");
        }
    }

    /// <summary>Bounds of the column relative to the grid.</summary>
    public Rect GetColumnBounds(int columnIndex)
    {
        return new Rect(_columnWidths.Take(columnIndex).Sum(), 0, _columnWidths[columnIndex], Height);
    }

    /// <summary>Bounds of the row relative to the grid.</summary>
    public Rect GetRowBounds(int rowIndex)
    {
        return new Rect(0, _rowHeights.Take(rowIndex).Sum(), Width, _rowHeights[rowIndex]);
    }

    /// <summary>Scales one column (not below the minimum width) and refits the contents.</summary>
    public void ResizeColumn(int columnIndex, double factor, double minWidth = 0)
    {
        _columnWidths[columnIndex] = Math.Max(_columnWidths[columnIndex] * factor, minWidth);
        UpdateEntitiesBounds();
        OnPropertyChanged("ColumnWidths");
    }

    /// <summary>Scales one row (not below the minimum height) and refits the contents.</summary>
    public void ResizeRow(int rowIndex, double factor, double minHeight = 0)
    {
        _rowHeights[rowIndex] = Math.Max(_rowHeights[rowIndex] * factor, minHeight);
        UpdateEntitiesBounds();
        OnPropertyChanged("RowHeights");
    }

    /// <summary>Takes the column widths and row heights of another grid of the same shape.</summary>
    public void ResizeCells(IList<double> columnWidths, IList<double> rowHeights)
    {
        for (int i = 0; i < Math.Min(columnWidths.Count, _columnWidths.Count); i++)
            _columnWidths[i] = columnWidths[i];
        for (int i = 0; i < Math.Min(rowHeights.Count, _rowHeights.Count); i++)
            _rowHeights[i] = rowHeights[i];
        UpdateEntitiesBounds();
        OnPropertyChanged("ColumnWidths");
        OnPropertyChanged("RowHeights");
    }

    /// <summary>The columns of a nested grid follow the cell holding it (set by the grid tool).</summary>
    public bool AreColumnsDepended { get; set; }

    /// <summary>The rows of a nested grid follow the cell holding it (set by the grid tool).</summary>
    public bool AreRowsDepended { get; set; }

    /// <summary>The smallest width of the column: the cell minimum, or what a nested grid in it needs.</summary>
    public double GetMinAllowedColumnWidth(int columnIndex, double minCellWidth)
    {
        double result = minCellWidth;
        foreach (var cell in _columns[columnIndex])
        {
            if (cell.IsParentCell)
                result = Math.Max(result, cell.Structure.GetMinAllowedStructureWidth(minCellWidth) + cell.Padding.Left + cell.Padding.Right);
        }
        return result;
    }

    /// <summary>The smallest height of the row: the cell minimum, or what a nested grid in it needs.</summary>
    public double GetMinAllowedRowHeight(int rowIndex, double minCellHeight)
    {
        double result = minCellHeight;
        foreach (var column in _columns)
        {
            var cell = column[rowIndex];
            if (cell.IsParentCell)
                result = Math.Max(result, cell.Structure.GetMinAllowedStructureHeight(minCellHeight) + cell.Padding.Top + cell.Padding.Bottom);
        }
        return result;
    }

    public double GetMinAllowedStructureWidth(double minCellWidth)
    {
        return Enumerable.Range(0, ColumnCount).Sum(col => GetMinAllowedColumnWidth(col, minCellWidth));
    }

    public double GetMinAllowedStructureHeight(double minCellHeight)
    {
        return Enumerable.Range(0, RowCount).Sum(row => GetMinAllowedRowHeight(row, minCellHeight));
    }

    /// <summary>The smallest height of the row, whichever edge of it the grid editor moves.</summary>
    public double GetMinAllowedRowHeight(int rowIndex, RowsResizeDirection resizeDirection, double minCellHeight)
    {
        return GetMinAllowedRowHeight(rowIndex, minCellHeight);
    }

    /// <summary>The smallest height of each of the rows.</summary>
    public Dictionary<int, double> GetMinAllowedRowsHeights(IEnumerable<int> rowIndexes, RowsResizeDirection resizeDirection, double minCellHeight)
    {
        return rowIndexes.Distinct().ToDictionary(row => row, row => GetMinAllowedRowHeight(row, minCellHeight));
    }

    /// <summary>The row group holding the row under the point (relative to the grid), or null.</summary>
    public Ranges.ReadonlyRange? GetRowGroupKeyByPoint(Point point)
    {
        double top = 0;
        for (int row = 0; row < RowCount; row++)
        {
            if (point.Y >= top && point.Y < top + _rowHeights[row])
                return _rowGroups.Find(row);
            top += _rowHeights[row];
        }
        return null;
    }

    /// <summary>Bounds of the rows of the group relative to the grid.</summary>
    public Rect GetRowGroupBounds(Ranges.ReadonlyRange rowGroup)
    {
        return new Rect(0, _rowHeights.Take(rowGroup.Start).Sum(), Width, _rowHeights.Skip(rowGroup.Start).Take(rowGroup.Length).Sum());
    }

    /// <summary>Copies the layout and clones of the cells into the destination.</summary>
    public void CloneFields(GridStructure destination, GridCell? parentCell)
    {
        destination._columns.Clear();
        destination._mergeGroups.Clear();
        destination._columnWidths.Clear();
        destination._rowHeights.Clear();
        destination._rowGroups.Clear();
        if (parentCell != null)
            destination.ParentCell = parentCell;

        destination.ColumnBorderThickness = ColumnBorderThickness;
        destination.RowBorderThickness = RowBorderThickness;
        destination.ColumnBorderColor = ColumnBorderColor;
        destination.RowBorderColor = RowBorderColor;

        foreach (var width in _columnWidths)
            destination._columnWidths.Add(width);
        foreach (var height in _rowHeights)
            destination._rowHeights.Add(height);
        foreach (var column in _columns)
            destination._columns.Add(column.Select(cell => cell.Clone(destination)).ToList());
        foreach (var group in _mergeGroups)
            destination.AddMergeGroup(group.StartCol, group.EndCol, group.StartRow, group.EndRow);
        foreach (var range in _rowGroups)
            destination._rowGroups.Define(range.Start, range.End);
    }

    /// <summary>
    /// Column widths, row heights, inner borders, the cells column by column, the merge groups
    /// and the row groups.
    /// </summary>
    public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
    {
        writer.Write(_columnWidths.Count);
        foreach (var width in _columnWidths)
            writer.Write(width);
        writer.Write(_rowHeights.Count);
        foreach (var height in _rowHeights)
            writer.Write(height);

        writer.Write(ColumnBorderThickness);
        writer.Write(RowBorderThickness);
        writer.Write(ColumnBorderColor);
        writer.Write(RowBorderColor);

        foreach (var column in _columns)
        {
            foreach (var cell in column)
                cell.Serialize(writer, context);
        }

        writer.Write(_mergeGroups.Count);
        foreach (var group in _mergeGroups)
        {
            writer.Write(group.StartCol);
            writer.Write(group.EndCol);
            writer.Write(group.StartRow);
            writer.Write(group.EndRow);
        }

        _rowGroups.Serialize(writer, context);
    }

    public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context, GridCell? parentCell)
    {
        if (parentCell != null)
            ParentCell = parentCell;

        _columns.Clear();
        _mergeGroups.Clear();
        _columnWidths.Clear();
        _rowHeights.Clear();

        int columnCount = reader.ReadInt32();
        for (int i = 0; i < columnCount; i++)
            _columnWidths.Add(reader.ReadDouble());
        int rowCount = reader.ReadInt32();
        for (int i = 0; i < rowCount; i++)
            _rowHeights.Add(reader.ReadDouble());

        ColumnBorderThickness = reader.ReadDouble();
        RowBorderThickness = reader.ReadDouble();
        ColumnBorderColor = reader.ReadColor();
        RowBorderColor = reader.ReadColor();

        for (int col = 0; col < columnCount; col++)
        {
            var column = new List<GridCell>();
            _columns.Add(column);
            for (int row = 0; row < rowCount; row++)
            {
                var cell = new GridCell { Parent = this };
                column.Add(cell);
                cell.Deserialize(reader, context);
            }
        }

        int groupCount = reader.ReadInt32();
        for (int i = 0; i < groupCount; i++)
        {
            int startCol = reader.ReadInt32();
            int endCol = reader.ReadInt32();
            int startRow = reader.ReadInt32();
            int endRow = reader.ReadInt32();
            AddMergeGroup(startCol, endCol, startRow, endRow);
        }

        _rowGroups.Deserialize(reader, context);
    }

    private void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
