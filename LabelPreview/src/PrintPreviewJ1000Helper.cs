/*
 * Computes the layout, in dots, of label previews set out in columns and grouped into trays of two
 * rows, and draws the tray graphics behind them. Every gap derives from CHICLET_PRINTER_OFFSET, a
 * public mutable static, so changing it moves every position and size returned here. Each full
 * tray also adds three quarters of a row of extra height. DrawTrays reuses the extent helpers to
 * size one tray. For each tray it then draws a background, slot outlines numbered 1 and 2, and a
 * handle, scaling every dot value and shifting it by the scroll offset.
 */
using PrintEngine.Common.Framework.Extensions;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace LabelPreview
{
    public static class PrintPreviewJ1000Helper
    {
        public static double CHICLET_PRINTER_OFFSET = 50;
        private const double TRAY_HANDLE_ROUNDED = 5;
        private const double PERCENTAGE_EXTRA_LABEL_SIZE_FOR_TRAY = 0.75;
        private const double PERCENTAGE_OF_TRAY_HANDLE_SIZE_FOR_THE_TRAY = 0.25;
        private const double PERCENTAGE_OF_TRAY_OFFSET_FROM_PREVIEW_BORDER = 0.1;
        private const int LABELS_BY_TRAY_IN_J1000 = 2;

        /// <summary>
        /// Counts only the gaps up to and including this column, not label widths: column 0 gives
        /// 50 and column 2 gives 150.
        /// </summary>
        public static double GetXOffSet(int column)
        {
            return ((column + 1) * CHICLET_PRINTER_OFFSET);
        }

        /// <summary>
        /// Sums the rows above, one gap per row including this one, and the tray extra for each
        /// tray above. Example with rowHeight 100 and two labels per tray: row 3 gives 300 + 4*50 +
        /// 1*75 = 575, and row 0 gives 50. labelsByTray must not be zero, because the tray index
        /// uses integer division.
        /// </summary>
        public static double GetYOffSet(int row, double rowHeight, int labelsByTray)
        {
            double heightToLastRow = row * rowHeight;
            int rowIndex = row + 1;
            double percentageOfSpacingOffsetTop = rowIndex * CHICLET_PRINTER_OFFSET;
            int currentTray = row / labelsByTray;
            double additionalTrayHandleHeight = GetAdditionalTrayHandleHeight(rowHeight);
            double totalAdditionalTrayHandleHeight = currentTray * additionalTrayHandleHeight;
            double totalHeightToLastRow = heightToLastRow + percentageOfSpacingOffsetTop + totalAdditionalTrayHandleHeight;
            return totalHeightToLastRow;
        }

        public static int GetLabelsByTray()
        {
            return LABELS_BY_TRAY_IN_J1000;
        }

        /// <summary>
        /// Adds the widths of all columns and one gap more than the column count, leaving a margin
        /// on both sides: 3 columns of 200 give 600 + 4*50 = 800.
        /// </summary>
        public static double GetXOffSetExtent(int childrenPerRow, double rowWidth)
        {
            double percentageOfChildrenWidthToRow = childrenPerRow * rowWidth;
            int childrenAnOffset = childrenPerRow + 1;
            double percentageOfSpacingOffsetBetweenChildren = childrenAnOffset * CHICLET_PRINTER_OFFSET;
            double extentForRow = percentageOfChildrenWidthToRow + percentageOfSpacingOffsetBetweenChildren;

            return extentForRow;
        }

        /// <summary>
        /// Example with rowHeight 100 and two labels per tray: 2 rows give 200 + 100 + 75 = 375.
        /// For 3 rows the sum is 300 + 150 + 75 = 525, then the empty slot of the last tray adds
        /// 100 and that partial tray adds a full row height of 100 rather than 75, for 725.
        /// </summary>
        public static double GetYOffSetExtent(double totalRows, double rowHeight, int labelsByTray)
        {
            double extentHeight = 0;
            extentHeight = totalRows * rowHeight;
            double totalRowsAsDouble = (double)totalRows;
            extentHeight = extentHeight + totalRowsAsDouble * CHICLET_PRINTER_OFFSET;
            // Integer division counts only full trays; a partial last tray is handled below.
            int totalTrays = (int)totalRowsAsDouble / labelsByTray;
            double additionalTrayHandleHeight = GetAdditionalTrayHandleHeight(rowHeight);
            double totalAdditionalTrayHandleHeight = totalTrays * additionalTrayHandleHeight;
            extentHeight = extentHeight + totalAdditionalTrayHandleHeight;
            double rowLeftForTray = (double)totalRowsAsDouble % labelsByTray;
            if (rowLeftForTray > 0)
            {
                double rowEmpties = (labelsByTray - rowLeftForTray) * rowHeight;
                extentHeight = extentHeight + rowEmpties;
                totalAdditionalTrayHandleHeight = rowHeight;
                extentHeight = extentHeight + totalAdditionalTrayHandleHeight;
            }
            return extentHeight;
        }

        public static void DrawTrays(DrawingContext drawingContext, PrintEngine.LabelPartsDB.LabelPartInfo partInfo, List<PrintLabelPreview> labelPreviews, System.Windows.Point offset, double scaleRatio)
        {
            int childrenPerRow = partInfo.ColumnsPerSheet;
            // Rows are rounded up so a partly filled row still counts: 5 labels in 2 columns give
            // 3 rows, and so 2 trays.
            double totalRowsForPreview = (Math.Ceiling(labelPreviews.Count / (Double)childrenPerRow));
            int labelsByTray = GetLabelsByTray();
            int totalTrays = GetTotalTrays(totalRowsForPreview, labelsByTray);

            double labelWidthToDots = partInfo.Width.PartDimensionInInches().InchesToDots();
            double labelHeightToDots = partInfo.Height.PartDimensionInInches().InchesToDots();

            var totalWidth = GetXOffSetExtent(childrenPerRow, labelWidthToDots);
            double extentWidth = GetXOffSetExtent(childrenPerRow, labelWidthToDots);
            // Height of one tray, taken as the extent of exactly labelsByTray rows; with 100-dot
            // labels that is 375, which is also the distance between tray tops.
            double extentHeight = GetYOffSetExtent(labelsByTray, labelHeightToDots, labelsByTray);

            // The background leaves out the last gap and is inset by the tray offset on the left
            // and right.
            double trayHeight = (extentHeight - CHICLET_PRINTER_OFFSET);
            double trayOffSetLeft = GetTrayOffSet();
            double trayWidth = (extentWidth - trayOffSetLeft * 2);
            var trayColor = Brushes.DarkGray;
            var trayBorderColor = Brushes.DarkGray;

            for (int i = 1; i <= totalTrays; i++)
            {
                // Tray i starts at the small inset plus (i - 1) tray heights: with 375-dot trays,
                // tray 2 starts at 380.
                double trayOffSetTop = trayOffSetLeft;
                if (i > 1)
                {
                    int firstTray = (i - 1);
                    trayOffSetTop = (trayOffSetTop + extentHeight * firstTray);
                }

                // Brushes are reset at the top of each pass because later steps switch them to
                // transparent and white.
                trayColor = Brushes.DarkGray;
                trayBorderColor = Brushes.DarkGray;

                // Each rectangle is laid out in dots, then multiplied by scaleRatio and shifted by
                // the scroll offset into view coordinates.
                Rect trayRect = new Rect(new System.Windows.Point(trayOffSetLeft * scaleRatio - offset.X, trayOffSetTop * scaleRatio - offset.Y), new System.Windows.Size(trayWidth * scaleRatio, trayHeight * scaleRatio));
                drawingContext.DrawRoundedRectangle(trayColor, new Pen(trayBorderColor, 1), trayRect, TRAY_HANDLE_ROUNDED, TRAY_HANDLE_ROUNDED);

                Rect trayHandleRectLTFirstPart = new Rect(new System.Windows.Point(trayOffSetLeft * scaleRatio - offset.X, trayOffSetTop * scaleRatio - offset.Y), new System.Windows.Size(trayWidth * scaleRatio, labelHeightToDots * scaleRatio));
                drawingContext.DrawRectangle(trayColor, new Pen(trayBorderColor, 1), trayHandleRectLTFirstPart);

                trayColor = Brushes.Transparent;
                trayBorderColor = Brushes.LightGray;

                double numberHeight = labelHeightToDots * PERCENTAGE_EXTRA_LABEL_SIZE_FOR_TRAY;
                double trayHandleHeight = labelHeightToDots;
                double trayHandleOffsetLeft = CHICLET_PRINTER_OFFSET;
                // With two labels per tray, tray i holds rows 2i - 2 and 2i - 1, so the slot
                // outlines sit at the same GetYOffSet positions as those rows.
                double trayHandleOffsetTop = GetYOffSet(i * labelsByTray - labelsByTray, labelHeightToDots, labelsByTray);
                double trayHandleWidth = (extentWidth - CHICLET_PRINTER_OFFSET * 2);
                var trayHandleRect = new Rect(new System.Windows.Point(trayHandleOffsetLeft * scaleRatio - offset.X, trayHandleOffsetTop * scaleRatio - offset.Y), new System.Windows.Size(trayHandleWidth * scaleRatio, trayHandleHeight * scaleRatio));
                drawingContext.DrawRectangle(trayColor, new Pen(trayBorderColor, 1), trayHandleRect);

                var typeface = new Typeface(new FontFamily("Arial"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);

                // The number is first measured at unscaled size so it is centred in dots, then
                // rebuilt at scaled size for drawing; its font size is three quarters of a label
                // height.
                var labelNumberText = new FormattedText("1", System.Globalization.CultureInfo.CurrentUICulture, System.Windows.FlowDirection.LeftToRight, typeface, numberHeight, Brushes.White);

                double textOffsetX, textOffsetY;
                textOffsetX = trayHandleOffsetLeft + ((trayHandleWidth) / 2) - labelNumberText.Width / 2;
                textOffsetY = trayHandleOffsetTop + ((trayHandleHeight) / 2) - labelNumberText.Height / 2;
                var labelNumberTextPoint = new System.Windows.Point(textOffsetX * scaleRatio - offset.X, textOffsetY * scaleRatio - offset.Y);
                labelNumberText = new FormattedText("1", System.Globalization.CultureInfo.CurrentUICulture, System.Windows.FlowDirection.LeftToRight, typeface, numberHeight * scaleRatio, Brushes.White);
                drawingContext.DrawText(labelNumberText, labelNumberTextPoint);

                trayHandleHeight = labelHeightToDots;
                trayHandleOffsetLeft = CHICLET_PRINTER_OFFSET;
                trayHandleOffsetTop = GetYOffSet(i * labelsByTray - 1, labelHeightToDots, labelsByTray);
                trayHandleWidth = (extentWidth - CHICLET_PRINTER_OFFSET * 2);

                var trayHandleRect2 = new Rect(new System.Windows.Point(trayHandleOffsetLeft * scaleRatio - offset.X, trayHandleOffsetTop * scaleRatio - offset.Y), new System.Windows.Size(trayHandleWidth * scaleRatio, trayHandleHeight * scaleRatio));
                drawingContext.DrawRectangle(trayColor, new Pen(trayBorderColor, 1), trayHandleRect2);

                typeface = new Typeface(new FontFamily("Arial"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);

                var labelNumberText2 = new FormattedText("2", System.Globalization.CultureInfo.CurrentUICulture, System.Windows.FlowDirection.LeftToRight, typeface, numberHeight, Brushes.White);

                textOffsetX = trayHandleOffsetLeft + ((trayHandleWidth) / 2) - labelNumberText2.Width / 2;
                textOffsetY = trayHandleOffsetTop + ((trayHandleHeight) / 2) - labelNumberText2.Height / 2;
                var labelNumberTextPoint2 = new System.Windows.Point(textOffsetX * scaleRatio - offset.X, textOffsetY * scaleRatio - offset.Y);
                labelNumberText2 = new FormattedText("2", System.Globalization.CultureInfo.CurrentUICulture, System.Windows.FlowDirection.LeftToRight, typeface, numberHeight * scaleRatio, Brushes.White);
                drawingContext.DrawText(labelNumberText2, labelNumberTextPoint2);

                trayColor = Brushes.White;
                trayBorderColor = Brushes.White;

                // The white handle ends one gap above the background's bottom edge: with 100-dot
                // rows the handle height is 25, and a tray at top 5 with height 325 puts the
                // handle top at 5 + 325 - 75 = 255.
                double trayHandleHandleHeight = GetHandleHeight(labelHeightToDots);
                double trayHandleHandleOffsetLeft = CHICLET_PRINTER_OFFSET;
                double trayHandleHandleOffsetTop = ((trayOffSetTop) + trayHeight - (trayHandleHandleHeight + CHICLET_PRINTER_OFFSET));
                double trayHandleHandleWidth = (extentWidth - CHICLET_PRINTER_OFFSET * 2);

                var trayHandleHandleRect = new Rect(new System.Windows.Point(trayHandleHandleOffsetLeft * scaleRatio - offset.X, trayHandleHandleOffsetTop * scaleRatio - offset.Y), new System.Windows.Size(trayHandleHandleWidth * scaleRatio, trayHandleHandleHeight * scaleRatio));
                drawingContext.DrawRoundedRectangle(trayColor, new Pen(trayBorderColor, 1), trayHandleHandleRect, TRAY_HANDLE_ROUNDED, TRAY_HANDLE_ROUNDED);
            }
        }

        /// <summary>
        /// Extra height for each tray: 75 for a 100-dot row.
        /// </summary>
        private static double GetAdditionalTrayHandleHeight(double rowHeight)
        {
            return rowHeight * PERCENTAGE_EXTRA_LABEL_SIZE_FOR_TRAY;
        }

        /// <summary>
        /// Rounds up: 3 rows give 1 full tray plus 1 partial, so 2; 4 rows give 2; 0 rows give 0,
        /// so nothing is drawn.
        /// </summary>
        private static int GetTotalTrays(double totalRows, int labelsByTray)
        {
            double totalRowsAsDouble = (double)totalRows;
            int totalTrays = ((int)totalRowsAsDouble / labelsByTray);
            if ((totalRowsAsDouble % labelsByTray) > 0)
            {
                totalTrays = (totalTrays + 1);
            }
            return totalTrays;
        }

        /// <summary>
        /// A quarter of a row: 25 for a 100-dot row.
        /// </summary>
        private static double GetHandleHeight(double rowHeight)
        {
            return (rowHeight * PERCENTAGE_OF_TRAY_HANDLE_SIZE_FOR_THE_TRAY);
        }

        /// <summary>
        /// 50 * 0.1 gives an inset of 5 dots.
        /// </summary>
        private static double GetTrayOffSet()
        {
            return CHICLET_PRINTER_OFFSET * PERCENTAGE_OF_TRAY_OFFSET_FROM_PREVIEW_BORDER;
        }
    }
}
