// Written for the build: the print-preview surface of the tray-fed J1000 printer (PrintPreviewType.Chiclet),
// chosen by PrintPreview.SetupPrintPreviewType. It places the labels and draws the trays with
// PrintPreviewJ1000Helper's layout (in dots, then scaled by the zoom); the rest is PrintPreviewControl's.
using System;
using System.Windows;
using System.Windows.Media;
using PrintEngine.Common.Framework.Extensions;

namespace LabelPreview
{
    public class ChicletPrintPreviewControl : PrintPreviewControl
    {
        private double LabelWidthInDots
        {
            get { return PartInfo.Width.PartDimensionInInches().InchesToDots(); }
        }

        private double LabelHeightInDots
        {
            get { return PartInfo.Height.PartDimensionInInches().InchesToDots(); }
        }

        /// <summary>
        /// All rows of labels, grouped in trays, with the gaps around them.
        /// </summary>
        protected override Size CalculateExtent()
        {
            if (PartInfo == null || ListOfLabelPreview.Count == 0)
            {
                return new Size();
            }

            int columns = PartInfo.ColumnsPerSheet;
            double rows = Math.Ceiling(ListOfLabelPreview.Count / (double)columns);
            double scaleRatio = GetScaleRatio();

            return new Size(
                PrintPreviewJ1000Helper.GetXOffSetExtent(columns, LabelWidthInDots) * scaleRatio,
                PrintPreviewJ1000Helper.GetYOffSetExtent(rows, LabelHeightInDots, PrintPreviewJ1000Helper.GetLabelsByTray()) * scaleRatio);
        }

        /// <summary>
        /// The label's slot in its tray row, scaled and shifted by the scroll offset.
        /// </summary>
        public override Point CalcLabelOffset(int index)
        {
            int columns = PartInfo.ColumnsPerSheet;
            int row = index / columns;
            int column = index % columns;
            double scaleRatio = GetScaleRatio();

            double x = PrintPreviewJ1000Helper.GetXOffSet(column) + column * LabelWidthInDots;
            double y = PrintPreviewJ1000Helper.GetYOffSet(row, LabelHeightInDots, PrintPreviewJ1000Helper.GetLabelsByTray());

            return new Point(x * scaleRatio - Offset.X, y * scaleRatio - Offset.Y);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (Designs != null && PartInfo != null && ListOfLabelPreview.Count > 0)
            {
                PrintPreviewJ1000Helper.DrawTrays(drawingContext, PartInfo, ListOfLabelPreview, Offset, GetScaleRatio());
            }
        }
    }
}
