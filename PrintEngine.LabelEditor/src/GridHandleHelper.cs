/*
 * Shared resize math for the grid's drag handles. Callers pass the handle's current position, the
 * fixed anchor edge and the new pointer position, all in dots. GetScaleFactor turns these into a
 * ratio of new size to old size, and the resize methods apply that ratio to the chosen rows or
 * columns through the grid structure. When growing, every chosen track is scaled alike. When
 * shrinking, tracks already at their minimum are set aside first, so only the rest absorb the
 * change. The whole-grid methods also move the preview when its top or left edge is the one
 * dragged.
 */
using PrintEngine.UDF;
using PrintEngine.Common.Framework.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;



namespace PrintEngine.LabelEditor
{
    public static class GridHandleHelper
    {
        /// <summary>
        /// Smallest cell size is 12 dots each way. The inch forms are what gets compared with the
        /// structure's row heights and column widths, which are kept in inches.
        /// </summary>
        public static double MinAllowedCellWidthInDots        { get { return 12; } }
        public static double MinAllowedCellWidthInInches      { get { return MinAllowedCellWidthInDots.DotsToInches(); } }

        public static double MinAllowedCellHeightInDots       { get { return 12; } }
        public static double MinAllowedCellHeightInInches     { get { return MinAllowedCellHeightInDots.DotsToInches(); } }

        public static void ResizeRowsVerticaly(GridEntity grid, IEnumerable<int> rowIndexes, RowsResizeDirection resizeDirection, double locationY, double anchorPointY, double currentY)
        {
            // True when the pointer is at or beyond the handle, away from the anchor. The rows
            // then grow or stay the same, so no minimum check is needed.
            if (locationY > anchorPointY && currentY >= locationY || locationY < anchorPointY && currentY <= locationY)
            {
                double factor = GetScaleFactor(locationY, anchorPointY, currentY, 0);
                foreach (int rowIndex in rowIndexes)
                {
                    grid.Structure.ResizeRow(rowIndex, factor);
                }
            }
            else
            {
                Dictionary<int, double> minAllowedRowsHeights = grid.Structure.GetMinAllowedRowsHeights(rowIndexes, resizeDirection, MinAllowedCellHeightInInches);
                Dictionary<int, double> resizeCoefficients = new Dictionary<int, double>();

                for (int i = 0; i < grid.Structure.ColumnCount; i++)
                {
                    List<int> rowsThatNotAtMaxHeight = new List<int>();
                    double notScalableHeight = 0;

                    foreach (int rowIndex in rowIndexes)
                    {
                        // A row taller than its minimum can still shrink. Otherwise its minimum
                        // height counts as fixed space that the scale factor must leave out.
                        if (grid.Structure.RowHeights[rowIndex] > minAllowedRowsHeights[rowIndex])
                            rowsThatNotAtMaxHeight.Add(rowIndex);
                        else
                            notScalableHeight += minAllowedRowsHeights[rowIndex];
                    }

                    // Example: anchor 0, handle 100, pointer 50, one fixed row of 20 dots. The
                    // scalable span of 80 must become 30, so the factor is 0.375.
                    double scaleCoefficient = GetScaleFactor(locationY, anchorPointY, currentY, notScalableHeight.InchesToDots());

                    foreach (int rowThatNotAtMaxHeight in rowsThatNotAtMaxHeight)
                    {
                        // A row seen again keeps the larger factor, that is, the smaller shrink.
                        if (resizeCoefficients.ContainsKey(rowThatNotAtMaxHeight))
                            resizeCoefficients[rowThatNotAtMaxHeight] = Math.Max(
                                resizeCoefficients[rowThatNotAtMaxHeight],
                                scaleCoefficient);
                        else
                            resizeCoefficients.Add(rowThatNotAtMaxHeight, scaleCoefficient);
                    }
                }

                foreach (KeyValuePair<int, double> kvp in resizeCoefficients)
                {
                    grid.Structure.ResizeRow(kvp.Key, kvp.Value, minAllowedRowsHeights[kvp.Key]);
                }
            }
        }
        public static void ResizeGridVerticaly(GridShapePreview gridShapePreview, double locationY, double anchorPointY, double currentY)
        {
            double preHeight = gridShapePreview.Grid.Height;
            ResizeGridVerticaly(gridShapePreview.Grid, locationY, anchorPointY, currentY);
            // When the top edge is dragged (handle above anchor), the grid grows or shrinks
            // upward. Its position therefore moves down by the lost height in dots, keeping the
            // bottom edge fixed; for example, going from 2 in to 1.5 in shifts it down by 0.5 in.
            if (locationY < anchorPointY)
            {
                Point position = gridShapePreview.Position;
                position.Offset(0, (preHeight - gridShapePreview.Grid.Height).InchesToDots());
                gridShapePreview.Position = position;
            }
        }
        public static void ResizeGridVerticaly(GridEntity gridEntity, double locationY, double anchorPointY, double currentY)
        {
            IEnumerable<int> rowIndexes = Enumerable.Range(0, gridEntity.Structure.RowCount);
            ResizeRowsVerticaly(gridEntity, rowIndexes, RowsResizeDirection.BalanceRowsHeights, locationY, anchorPointY, currentY);
        }

        public static void ResizeColumnsHorizontaly(GridEntity grid, IEnumerable<int> columnIndexes, double locationX, double anchorPointX, double currentX)
        {
            // Same growth test as for rows: the pointer is at or beyond the handle, away from the
            // anchor.
            if (locationX > anchorPointX && currentX >= locationX || locationX < anchorPointX && currentX <= locationX)
            {
                double factor = GetScaleFactor(locationX, anchorPointX, currentX, 0); 
                foreach (int columnIndex in columnIndexes)
                {
                    grid.Structure.ResizeColumn(columnIndex, factor);
                }
            }
            else
            {
                Dictionary<int, double> resizeCoefficients = new Dictionary<int, double>();
                for (int i = 0; i < grid.Structure.RowCount; i++)
                {
                    List<int> columnsThatNotAtMaxWidth = new List<int>();
                    double notScalableWidth = 0;

                    foreach (int columnIndex in columnIndexes)
                    {
                        // Columns wider than their minimum can shrink. Narrower or equal ones add
                        // their minimum width to the fixed space left out of the factor.
                        if (grid.Structure.ColumnWidths[columnIndex] > grid.Structure.GetMinAllowedColumnWidth(columnIndex, MinAllowedCellWidthInInches))
                            columnsThatNotAtMaxWidth.Add(columnIndex);
                        else
                            notScalableWidth += grid.Structure.GetMinAllowedColumnWidth(columnIndex, MinAllowedCellWidthInInches);
                    }
                    double scaleCoefficient = GetScaleFactor(
                        locationX, 
                        anchorPointX, 
                        currentX, 
                        notScalableWidth.InchesToDots());

                    foreach (int columnThatNotAtMaxWidth in columnsThatNotAtMaxWidth)
                    {
                        if (resizeCoefficients.ContainsKey(columnThatNotAtMaxWidth))
                            resizeCoefficients[columnThatNotAtMaxWidth] = Math.Max(
                                resizeCoefficients[columnThatNotAtMaxWidth],
                                scaleCoefficient);
                        else
                            resizeCoefficients.Add(columnThatNotAtMaxWidth, scaleCoefficient);
                    }
                }

                foreach (KeyValuePair<int, double> kvp in resizeCoefficients)
                {
                    grid.Structure.ResizeColumn(kvp.Key, kvp.Value, grid.Structure.GetMinAllowedColumnWidth(kvp.Key, MinAllowedCellWidthInInches));
                }
            }
        }
        public static void ResizeGridHorizontaly(GridShapePreview gridShapePreview, double locationX, double anchorPointX, double currentX)
        {
            double preWidth = gridShapePreview.Grid.Width;
            IEnumerable<int> columnIndexes = Enumerable.Range(0, gridShapePreview.Grid.Structure.ColumnCount);
            ResizeColumnsHorizontaly(gridShapePreview.Grid, columnIndexes, locationX, anchorPointX, currentX);
            // With the left edge dragged, the grid position moves right by the lost width in dots,
            // so its right edge stays in place.
            if (locationX < anchorPointX)
            {
                Point position = gridShapePreview.Position;
                position.Offset((preWidth - gridShapePreview.Grid.Width).InchesToDots(), 0);
                gridShapePreview.Position = position;
            }
        }

        /// <summary>
        /// Returns the new-to-old size ratio of the span between anchor and handle. usedSpace, in
        /// dots, moves the anchor toward the handle so that fixed space is not scaled. Example:
        /// anchor 0, handle 100, pointer 150 gives preSize -100, postSize 50 and factor 1.5;
        /// pointer 50 gives 0.5.
        /// </summary>
        public static double GetScaleFactor(double location, double anchor, double current, double usedSpace)
        {
            if (location > anchor)
                anchor += usedSpace;
            else if (location < anchor)
                anchor -= usedSpace;

            double preSize = anchor - location;
            double postSize = current - location;
            var factor = ((preSize - postSize) / preSize);
            // A 0/0 result, when the span is empty and the pointer has not moved, counts as no
            // change. The result is kept at 0.001 or above, so a factor never reaches zero or goes
            // negative.
            return Math.Max(double.IsNaN(factor) ? 1 : factor, 0.001);
        }

    }
}
