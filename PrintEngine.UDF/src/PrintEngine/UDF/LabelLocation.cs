/*
 * Maps between a label's sequence number and its column/row cell on a sheet, for horizontal (row
 * by row) or vertical (column by column) processing from any of four start corners.
 * GetLabelLocation turns a number into a cell, and GetLabelNbr turns a cell back into a number
 * under the same rules. The normalize methods chain these two per page: a processing-order number
 * is placed in a cell and renumbered row by row from the top left, or the reverse. Overloads
 * without a start corner pass TopLeft, and an override row count above 1 replaces the page's
 * VerticalQty.
 */
namespace PrintEngine.UDF
{
    public static class LabelLocation
    {
        public static void GetLabelLocation(out int horzLabelPos, out int vertLabelPos,
            int currentLabelNum, int across, int down, LabelProcessingDirection direction)
        {
            GetLabelLocation(out horzLabelPos, out vertLabelPos,
            currentLabelNum, across, down, StartLabelPos.TopLeft, direction);
        }

        /// <summary>
        /// Horizontal order gives column n % across and row n / across, while vertical order gives
        /// row n % down and column n / down. Right or bottom corners mirror the column or row as
        /// size - 1 - pos. With across 3, down 2, horizontal and n = 4, the (column,row) is (1,1)
        /// from TopLeft and (1,0) from BottomRight.
        /// </summary>
        public static void GetLabelLocation(out int horzLabelPos, out int vertLabelPos, 
            int currentLabelNum, int across, int down, StartLabelPos startLabelPos, LabelProcessingDirection direction)
        {
            horzLabelPos = 0;
            vertLabelPos = 0;

            // Only a full grid wraps numbers. A single row or column uses the number directly and
            // ignores direction, so the number must already be below that length, and a 1 by 1
            // grid leaves both positions at 0.
            if (across > 1 && down > 1)
            {
                if (direction == LabelProcessingDirection.Vertical)
                {
                    if ((startLabelPos == StartLabelPos.BottomLeft) || (startLabelPos == StartLabelPos.BottomRight))
                    {
                        vertLabelPos = (down - (currentLabelNum % down)) - 1;
                    }
                    else
                    {
                        vertLabelPos = currentLabelNum % down;
                    }
                    if ((startLabelPos == StartLabelPos.TopRight) || (startLabelPos == StartLabelPos.BottomRight))
                    {
                        horzLabelPos = (across - (currentLabelNum / down)) - 1;
                    }
                    else
                    {
                        horzLabelPos = currentLabelNum / down;
                    }
                }
                else
                {
                    if ((startLabelPos == StartLabelPos.TopRight) || (startLabelPos == StartLabelPos.BottomRight))
                    {
                        horzLabelPos = (across - (currentLabelNum % across)) - 1;
                    }
                    else
                    {
                        horzLabelPos = currentLabelNum % across;
                    }
                    if ((startLabelPos == StartLabelPos.BottomLeft) || (startLabelPos == StartLabelPos.BottomRight))
                    {
                        vertLabelPos = ((down - currentLabelNum / across) - 1);
                    }
                    else
                    {
                        vertLabelPos = currentLabelNum / across;
                    }
                }
            }
            else if (across > 1)
            {
                if ((startLabelPos == StartLabelPos.TopRight) || (startLabelPos == StartLabelPos.BottomRight))
                {
                    horzLabelPos = (across - currentLabelNum) - 1;
                }
                else
                {
                    horzLabelPos = currentLabelNum;
                }
            }
            else if (down > 1)
            {
                if ((startLabelPos == StartLabelPos.BottomLeft) || (startLabelPos == StartLabelPos.BottomRight))
                {
                    vertLabelPos = (down - currentLabelNum) - 1;
                }
                else
                {
                    vertLabelPos = currentLabelNum;
                }
            }
        }

        public static int GetLabelNbr(int horzLabelPos, int vertLabelPos, int across, int down, LabelProcessingDirection direction)
        {
            return GetLabelNbr(horzLabelPos, vertLabelPos, across, down, StartLabelPos.TopLeft, direction);
        }

        /// <summary>
        /// Undoes the corner mirroring first, then counts row by row or column by column. With
        /// across 3, down 2, horizontal BottomRight, cell (1,0) mirrors to (1,1) and gives 1 * 3 +
        /// 1 = 4, which inverts the GetLabelLocation example.
        /// </summary>
        public static int GetLabelNbr(int horzLabelPos, int vertLabelPos, int across, int down, StartLabelPos startLabelPos, LabelProcessingDirection direction)
        {
            int labelNbr = 0;

            int horzLabelPosTemp = horzLabelPos;
            int vertLabelPosTemp = vertLabelPos;

            if (direction == LabelProcessingDirection.Vertical)
            {
                if ((startLabelPos == StartLabelPos.BottomLeft) || (startLabelPos == StartLabelPos.BottomRight))
                {
                    vertLabelPosTemp = (down - vertLabelPos) - 1;
                }
                if ((startLabelPos == StartLabelPos.TopRight) || (startLabelPos == StartLabelPos.BottomRight))
                {
                    horzLabelPosTemp = (across - horzLabelPos) - 1;
                }

                labelNbr = (horzLabelPosTemp * down) + vertLabelPosTemp;
            }
            else
            {
                if ((startLabelPos == StartLabelPos.TopRight) || (startLabelPos == StartLabelPos.BottomRight))
                {
                    horzLabelPosTemp = (across - horzLabelPos) - 1;
                }
                if ((startLabelPos == StartLabelPos.BottomLeft) || (startLabelPos == StartLabelPos.BottomRight))
                {
                    vertLabelPosTemp = (down - vertLabelPos) - 1;
                }

                labelNbr = (vertLabelPosTemp * across) + horzLabelPosTemp;
            }
            return labelNbr;
        }

        public static int GetNormalizedLabelNumber(Region region, LabelProcessingDirection direction,
            int labelNbr, int overrideVerticalLabelsPerPage, int startingLabelNbr)
        {
            return GetNormalizedLabelNumber(region, direction, StartLabelPos.TopLeft, labelNbr, overrideVerticalLabelsPerPage, startingLabelNbr);
        }

        public static int GetNormalizedLabelNumber(Region region, LabelProcessingDirection direction,
            StartLabelPos startLabelPos, int labelNbr, int overrideVerticalLabelsPerPage, int startingLabelNbr)
        {
            int retVal;
            // Vertical top-left order is converted arithmetically instead of through the cell
            // helpers. Whole columns filled past the start move the column, wrapping into the next
            // block of rows, and the remainder moves the row. With HorizontalQty 3, 2 rows and
            // start 0, label 3 gives row 1, column 1, normalized 4; label 6 gives colsToAdd 1, row
            // 2, column 0, normalized 6.
            if (direction == LabelProcessingDirection.Vertical && startLabelPos == StartLabelPos.TopLeft)
            {
                var labelCount = region.PageProperties.VerticalQty;
                var labelsPerRow = region.PageProperties.HorizontalQty;
                
                if (overrideVerticalLabelsPerPage > 1)
                {
                    labelCount = overrideVerticalLabelsPerPage;
                }

                var startRow = startingLabelNbr / labelsPerRow;
                var startCol = startingLabelNbr % labelsPerRow;
                
                var originalLabelCount = labelNbr - startingLabelNbr;
                var labelsPerCol = originalLabelCount / labelCount;

                var colsToAdd = (startCol + labelsPerCol) / labelsPerRow;
                var adjustedStartRow = startRow + (labelCount * colsToAdd) +
                    (originalLabelCount % labelCount);

                var newStartCol = (startCol + labelsPerCol) % labelsPerRow;


                return (region.PageProperties.HorizontalQty * adjustedStartRow) + newStartCol;
            }

            // process starting label number stuff
            int startingLabelNbrAdjustment = 0;

            // The adjustment is zero except in vertical order, which on this path means a start
            // corner other than top left.
            if (startingLabelNbr != 0)
            {
                startingLabelNbrAdjustment = GetVerticalAdjustment(region, direction, startLabelPos,
                    overrideVerticalLabelsPerPage, startingLabelNbr);
            }

            retVal = labelNbr;
            
            // top left and no override does not need a normalization
            if ((direction != LabelProcessingDirection.Horizontal || startLabelPos != StartLabelPos.TopLeft) ||
                (overrideVerticalLabelsPerPage > 1))
            {


                // These sizes are used for paging. An override above 1 replaces the row count and
                // recomputes labels per page from it, while 0 or 1 keeps the page values.
                var verticalQty = region.PageProperties.VerticalQty;
                var labelsPerPage = region.PageProperties.LabelsPerPage;


                if (overrideVerticalLabelsPerPage > 1)
                {
                    verticalQty = overrideVerticalLabelsPerPage;
                    labelsPerPage = verticalQty * region.PageProperties.HorizontalQty;
                }

                // Strips the start adjustment and places the number's position within its page in
                // processing order. It then pushes the row down by the adjustment and renumbers
                // that cell row by row from the top left. With HorizontalQty 3, override 2,
                // horizontal BottomLeft and label 7: 7 % 6 = 1 gives cell (1,1), renumbered 4,
                // plus page base 6 = 10.
                GetLabelLocation(out var startHorzLabelNbr, out var startVertLabelNbr, (labelNbr - startingLabelNbrAdjustment) % labelsPerPage,
                    region.PageProperties.HorizontalQty, verticalQty, startLabelPos,
                    direction);

                startVertLabelNbr += startingLabelNbrAdjustment;

                var newLabelNbr = GetLabelNbr(startHorzLabelNbr, startVertLabelNbr, region.PageProperties.HorizontalQty,
                    verticalQty, StartLabelPos.TopLeft,
                    LabelProcessingDirection.Horizontal);

                
                retVal = ((labelNbr - startingLabelNbrAdjustment) / labelsPerPage) * labelsPerPage + newLabelNbr;
            }
            return retVal;
        }

        public static int GetLabelNumberFromNormalized(Region region, LabelProcessingDirection direction, int labelNbr,
            int overrideVerticalLabelsPerPage)
        {
            return GetLabelNumberFromNormalized(region, direction, StartLabelPos.TopLeft, labelNbr,
                overrideVerticalLabelsPerPage);
        }

        /// <summary>
        /// Inverse of GetNormalizedLabelNumber's general path: the position within the page is read
        /// as a row-by-row top-left cell, renumbered in the requested order and corner, and the
        /// page base is added back. With the same sheet, 10 gives cell (1,1), BottomLeft number 1,
        /// result 7. It takes no starting label number.
        /// </summary>
        public static int GetLabelNumberFromNormalized(Region region, LabelProcessingDirection direction,
            StartLabelPos startLabelPos, int labelNbr,
            int overrideVerticalLabelsPerPage)
        {
            var retLabelNbr = labelNbr;

            // top left and no override does not need a normalization
            if ((direction != LabelProcessingDirection.Horizontal || startLabelPos != StartLabelPos.TopLeft) ||
                (overrideVerticalLabelsPerPage > 1))
            {
                var verticalQty = region.PageProperties.VerticalQty;
                var labelsPerPage = region.PageProperties.LabelsPerPage;

                if (overrideVerticalLabelsPerPage > 1)
                {
                    verticalQty = overrideVerticalLabelsPerPage;
                    labelsPerPage = verticalQty * region.PageProperties.HorizontalQty;
                }

                GetLabelLocation(out var normalHorzLabelNbr, out var normalVertLabelNbr, labelNbr % labelsPerPage,
                    region.PageProperties.HorizontalQty, verticalQty, StartLabelPos.TopLeft,
                    LabelProcessingDirection.Horizontal);

                var newLabelNbr = GetLabelNbr(normalHorzLabelNbr, normalVertLabelNbr, region.PageProperties.HorizontalQty,
                    verticalQty, startLabelPos,
                    direction);


                retLabelNbr = (labelNbr / labelsPerPage) * labelsPerPage + newLabelNbr;
            }


            return retLabelNbr;
        }

        private static int GetVerticalAdjustment(Region region,
            LabelProcessingDirection direction,
            StartLabelPos startLabelPos,
            int overrideVerticalLabelsPerPage, int startingLabelNbr)
        {
            // For vertical order, reduces the starting number to its position within one page and
            // normalizes that with a zero start, so the recursion goes no deeper. Dividing by
            // HorizontalQty gives the start's top-left row, which is the number of rows labels
            // shift down; other directions need no shift.
            if (direction == LabelProcessingDirection.Vertical)
            {
                // Get the start row and starting column
                var startingCol = startingLabelNbr % (region.PageProperties.HorizontalQty * (overrideVerticalLabelsPerPage > 1 ? overrideVerticalLabelsPerPage : region.PageProperties.VerticalQty));

                // retrieve the number of rows multiplying it by the new label count
                var adjustment = GetNormalizedLabelNumber(region, direction, startLabelPos, startingCol, overrideVerticalLabelsPerPage, 0);
                return adjustment / region.PageProperties.HorizontalQty;
            }
            return 0;
        }
    }
}
