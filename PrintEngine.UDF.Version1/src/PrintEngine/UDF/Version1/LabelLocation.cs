/*
 * Converts between a label's index on a page and its column/row position on a grid `across` wide
 * and `down` tall, for four start corners and a horizontal or vertical run direction.
 * GetLabelLocation and GetLabelNbr are inverses for a given corner and direction. The
 * normalization pair chains them to re-express an index in top-left, row-by-row order and back,
 * working on the page-local remainder and keeping the page offset. GetVerticalAdjustment shifts
 * rows when a vertical run begins at a non-zero starting label.
 */
namespace PrintEngine.UDF.Version1
{
    public static class LabelLocation
    {
        /// <summary>
        /// Computes the horizontal and vertical label positions of a single label number with respect
        /// to the top left corner based on direction (horizontal or vertical) and starting position
        /// </summary>
        public static void GetLabelLocation(out int horzLabelPos, out int vertLabelPos, int currentLabelNum, int across, int down,
            StartLabelPos startLabelPos, LabelProcessingDirection direction)
        {
            // Zero is the result for a single label and the fixed coordinate for a one-row or
            // one-column layout.
            horzLabelPos = 0;
            vertLabelPos = 0;
            // On a full grid the index must be below across × down, so callers reduce it modulo
            // the page size. Vertical runs fill a column before moving over; bottom corners mirror
            // the row and right corners mirror the column. For example, across 3, down 4,
            // BottomRight, label 5 gives row 4 - 1 - 1 = 2 and column 3 - 1 - 1 = 1.
            if (across > 1 && down > 1)
            {
                if (direction == LabelProcessingDirection.Vertical)
                {
                    if (startLabelPos == StartLabelPos.BottomLeft ||
                        startLabelPos == StartLabelPos.BottomRight)
                    {
                        vertLabelPos = down - ((currentLabelNum % down)) - 1;
                    }
                    else
                    {
                        vertLabelPos = (currentLabelNum % down);
                    }
                    if (startLabelPos == StartLabelPos.TopRight ||
                        startLabelPos == StartLabelPos.BottomRight)
                    {
                        horzLabelPos = across - ((currentLabelNum / down)) - 1;
                    }
                    else
                    {
                        horzLabelPos = (currentLabelNum / down);
                    }
                }
                else
                {
                    // Horizontal runs fill a row first: with across 3 and TopLeft, label 4 gives
                    // column 4 % 3 = 1 and row 4 / 3 = 1.
                    if (startLabelPos == StartLabelPos.TopRight ||
                         startLabelPos == StartLabelPos.BottomRight)
                    {
                        horzLabelPos = across - ((currentLabelNum % across)) - 1;
                    }
                    else
                    {
                        horzLabelPos = (currentLabelNum % across);
                    }
                    if (startLabelPos == StartLabelPos.BottomLeft ||
                       startLabelPos == StartLabelPos.BottomRight)
                    {
                        vertLabelPos = down - ((currentLabelNum / across)) - 1;
                    }
                    else
                    {
                        vertLabelPos = (currentLabelNum / across);
                    }
                }
            }
            else if (across > 1)
            {
                // A single row ignores direction and applies no modulo, so the index must already
                // be below across; right-hand corners count from the right end.
                if (startLabelPos == StartLabelPos.TopRight ||
                         startLabelPos == StartLabelPos.BottomRight)
                {
                    horzLabelPos = across - (currentLabelNum) - 1;
                }
                else
                {
                    horzLabelPos = currentLabelNum;
                }
            }
            else if (down > 1)
            {
                // A single column mirrors the row for bottom corners, and the index must already
                // be below down.
                if (startLabelPos == StartLabelPos.BottomLeft ||
                   startLabelPos == StartLabelPos.BottomRight)
                {
                    vertLabelPos = down - (currentLabelNum) - 1;
                }
                else
                {
                    vertLabelPos = (currentLabelNum);
                }
            }
        }

        /// <summary>
        /// Computes the label number with respect to the top left corner of a label at vetical/horizontal position based on 
        /// processing direction and start cornner
        /// </summary>
        public static int GetLabelNbr(int horzLabelPos, int vertLabelPos, int across, int down,
            StartLabelPos startLabelPos, LabelProcessingDirection direction)
        {
            // Undoes the corner mirroring, then encodes column × down + row for vertical runs or
            // row × across + column for horizontal runs. With across 3, down 4, BottomRight,
            // vertical, column 1 and row 2 become column 1 and row 1, so the result is 1 × 4 + 1 =
            // 5.
            int labelNbr = 0;
            int horz = horzLabelPos;
            int vert = vertLabelPos;

            if (direction == LabelProcessingDirection.Vertical)
            {
                if (startLabelPos == StartLabelPos.BottomLeft ||
                    startLabelPos == StartLabelPos.BottomRight)
                {
                    vert = down - vertLabelPos - 1;
                }
                if (startLabelPos == StartLabelPos.TopRight ||
                    startLabelPos == StartLabelPos.BottomRight)
                {
                    horz = across - horzLabelPos - 1;
                }
                labelNbr = (horz) * down + vert;
            }
            else
            {
                if (startLabelPos == StartLabelPos.TopRight ||
                         startLabelPos == StartLabelPos.BottomRight)
                {
                    horz = across - horzLabelPos - 1;
                }
                if (startLabelPos == StartLabelPos.BottomLeft ||
                       startLabelPos == StartLabelPos.BottomRight)
                {
                    vert = down - vertLabelPos - 1;
                }
                labelNbr = (vert) * across + horz;

            }
            return labelNbr;
        }

        /// <summary>
        /// It gets a normalized label number. When printing vertical and
        /// RightBottom, CenterLeft, CenterLeft, etc, normalization of all
        /// labelxxxx to be top left is APPLIED
        /// </summary>
        public static int GetNormalizedLabelNumber(Region region, LabelProcessingDirection direction, StartLabelPos startLabelPos, 
            int labelNbr, int overrideVerticalLabelsPerPage, int startingLabelNbr)
        {
            int verticalAdjustment = 0;
            if (startingLabelNbr != 0)
            {
                verticalAdjustment = GetVerticalAdjustment(region, direction, startLabelPos, overrideVerticalLabelsPerPage, startingLabelNbr );
            }
            int normalizedLabelNbr = labelNbr;
            // Horizontal TopLeft is already normalized order, so the number is returned unchanged
            // unless a vertical override above 1 redefines the page size.
            if (!(direction == LabelProcessingDirection.Horizontal && startLabelPos == StartLabelPos.TopLeft) || (overrideVerticalLabelsPerPage > 1))
            {
                int vert = region.PageProperties.VerticalQty;
                int labelCount = region.PageProperties.LabelsPerPage;
                // An override replaces the row count and makes the page size override ×
                // HorizontalQty; otherwise LabelsPerPage is used. The page size must be non-zero
                // for the modulo and division below.
                if (overrideVerticalLabelsPerPage > 1)
                {
                    vert = overrideVerticalLabelsPerPage;
                    labelCount = vert * region.PageProperties.HorizontalQty;
                }
                int horzLabelPos;
                int vertLabelPos;
                // Locates the page-local label under the real corner and direction, moves it down
                // by the adjustment rows, and re-encodes it in top-left horizontal order. The page
                // base is then added back. With 3 × 4 labels, vertical TopLeft and label 14, local
                // 2 sits at column 0, row 2, so 2 × 3 + 0 = 6 and the result is 12 + 6 = 18.
                GetLabelLocation(out horzLabelPos, out vertLabelPos, (labelNbr - verticalAdjustment) % labelCount, region.PageProperties.HorizontalQty, vert, startLabelPos, 
                    direction);
                vertLabelPos = vertLabelPos + verticalAdjustment;
                int labelNbrT = GetLabelNbr(horzLabelPos, vertLabelPos, region.PageProperties.HorizontalQty, vert, 
                    StartLabelPos.TopLeft, LabelProcessingDirection.Horizontal);
                normalizedLabelNbr = (((labelNbr - verticalAdjustment) / labelCount)) * labelCount + labelNbrT;

            }
            return normalizedLabelNbr;
        }


        /// <summary>
        /// UnNormalizes the labelNbr back to its original position based on the supplied start corner 
        /// and run direction
        /// </summary>
        public static int GetLabelNumberFromNormalized( Region region, LabelProcessingDirection direction, StartLabelPos startLabelPos, 
            int labelNbr, int overrideVerticalLabelsPerPage)
        {
            // Locates the page-local number in top-left horizontal order and re-encodes it with
            // the real corner and direction, applying no vertical adjustment. On the same page, 18
            // gives local 6 at column 0, row 2, which vertical TopLeft encodes as 0 × 4 + 2 = 2,
            // so the result is 14.
            int normalizedLabel = labelNbr;
            if (!(direction == LabelProcessingDirection.Horizontal && startLabelPos == StartLabelPos.TopLeft) || (overrideVerticalLabelsPerPage > 1))
            {
                int vertLabelQty = region.PageProperties.VerticalQty;
                int labelCount = region.PageProperties.LabelsPerPage;
                if (overrideVerticalLabelsPerPage > 1)
                {
                    vertLabelQty = overrideVerticalLabelsPerPage;
                    labelCount = vertLabelQty * region.PageProperties.HorizontalQty;
                }
                int horzLabelPos;
                int vertLabelPos;
                GetLabelLocation(out horzLabelPos, out vertLabelPos, labelNbr % labelCount, region.PageProperties.HorizontalQty,vertLabelQty,
                    StartLabelPos.TopLeft, LabelProcessingDirection.Horizontal);
                int labelNbrT = GetLabelNbr(horzLabelPos, vertLabelPos, region.PageProperties.HorizontalQty, vertLabelQty, startLabelPos, direction);
                normalizedLabel = (labelNbr / labelCount) * labelCount + labelNbrT;
            }

            return normalizedLabel;
        }
        /// <summary>
        /// Horizontal runs return 0. For vertical runs, this reduces the starting label to its
        /// page-local number and normalizes it with a start of 0, which ends the recursion after
        /// one level, then returns the normalized row. With 3 × 4 labels, vertical TopLeft and
        /// start 6, the start normalizes to 2 × 3 + 1 = 7, and 7 / 3 gives 2.
        /// </summary>
        private static int GetVerticalAdjustment(Region region, LabelProcessingDirection direction, StartLabelPos startLabelPos, int overrideVerticalLabelsPerPage, int startingLabelNbr)
        {
            if (direction == LabelProcessingDirection.Vertical)
            {
                int newStartingLabelNbr = startingLabelNbr  % (region.PageProperties.HorizontalQty * (overrideVerticalLabelsPerPage > 1 ? overrideVerticalLabelsPerPage : region.PageProperties.VerticalQty));
                int normalizedLabelNumber = GetNormalizedLabelNumber(region, direction, startLabelPos, newStartingLabelNbr, overrideVerticalLabelsPerPage, 0);
                return (normalizedLabelNumber / region.PageProperties.HorizontalQty);
            }
            return 0;
        }
    }
}
