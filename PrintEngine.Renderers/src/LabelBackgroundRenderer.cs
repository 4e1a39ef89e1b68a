using System.Windows;
using System.Windows.Media;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;

namespace PrintEngine.Renderers
{
    /// <summary>
    /// Draws the label background for printers that print the label's own colours: the label
    /// area, then each coloured zone of the part (zone sizes in ten-thousandths of an inch).
    /// </summary>
    public static class LabelBackgroundRenderer
    {
        private const double DotsPerInch = CommonTextHelper.DotsPerInch;
        /// <summary>
        /// Zone sizes are per inch: 5000 is half an inch, or 48 drawing units.
        /// </summary>
        private const double PartUnitsPerInch = 10000.0;

        /// <summary>
        /// Places the label area at the origin.
        /// </summary>
        public static void CalculateAndDrawBackgroundAreaForEnhancedInkjetPrinter(Region region, SyranexDrawingContext drawingContext, Brush labelBrush, Size labelSize, LabelPartInfo partInfo, double verticalAdjustment, double horizontalAdjustment)
        {
            CalculateAndDrawBackgroundAreaForEnhancedInkjetPrinter(region, drawingContext, labelBrush, new Rect(labelSize), partInfo, verticalAdjustment, horizontalAdjustment);
        }

        /// <summary>
        /// Adjustments are in inches and move the zones.
        /// </summary>
        public static void CalculateAndDrawBackgroundAreaForEnhancedInkjetPrinter(Region region, SyranexDrawingContext drawingContext, Brush labelBrush, Rect labelArea, LabelPartInfo partInfo, double verticalAdjustment, double horizontalAdjustment)
        {
            if (drawingContext == null)
                return;
            // The label area is filled first, even without part info, so the zones paint over it.
            drawingContext.DrawRectangle(labelBrush, null, labelArea);
            if (partInfo == null)
                return;
            foreach (var zone in partInfo.Zones)
            {
                // Fully transparent zones are skipped.
                if (zone.BackColor.A == 0)
                    continue;
                // Zones are placed relative to the label area; the adjustments move only the
                // zones, not the label fill.
                var rect = new Rect(labelArea.X + zone.OffsetX / PartUnitsPerInch * DotsPerInch + horizontalAdjustment * DotsPerInch,
                                    labelArea.Y + zone.OffsetY / PartUnitsPerInch * DotsPerInch + verticalAdjustment * DotsPerInch,
                                    zone.Width / PartUnitsPerInch * DotsPerInch,
                                    zone.Height / PartUnitsPerInch * DotsPerInch);
                double radius = zone.CornerRadius / PartUnitsPerInch * DotsPerInch;
                var brush = new SolidColorBrush(zone.BackColor);
                // A zero radius draws a plain rectangle.
                if (radius > 0)
                    drawingContext.DrawRoundedRectangle(brush, null, rect, radius, radius);
                else
                    drawingContext.DrawRectangle(brush, null, rect);
            }
        }
    }
}
