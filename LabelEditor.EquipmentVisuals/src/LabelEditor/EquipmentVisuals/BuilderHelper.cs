using System.Windows;
using PrintEngine.UDF;

namespace LabelEditor.EquipmentVisuals
{
    /// <summary>
    /// Shared pieces of the equipment-visual builders: the child poly-polylines of a visual's group
    /// (one drawn, one cut), the cut-out rectangle and the cut overlap of printed areas.
    /// </summary>
    public static class BuilderHelper
    {
        /// <summary>
        /// What a printed area reaches past a cut line on each side, so that no unprinted edge
        /// shows after cutting (the builders use the same 0.0625 for their own outlines).
        /// </summary>
        public const double CutOverlap = 0.0625;

        /// <summary>
        /// A poly-polyline that fills the visual's group at (0,0). The cutting one is cut and not
        /// printed; the other is printed as the visual is, and not cut.
        /// </summary>
        public static PolyPolyLineEntity CreateSlavePolyLine(LabelObjectDynamicPropertiesAdapter adapter, bool isCuttingEntity)
        {
            var entity = EntityFactory.GetLabelObject(MakeCoreEntities.PolyPolyLineTypeId) as PolyPolyLineEntity ?? new PolyPolyLineEntity();
            entity.Initialize();
            entity.Position = new Point(0, 0);
            entity.Width = adapter.Width;
            entity.Height = adapter.Height;
            entity.ZOrder = adapter.ZOrder;
            entity.CanCut = isCuttingEntity;
            entity.CanPrint = !isCuttingEntity && adapter.CanPrint;
            return entity;
        }

        /// <summary>The closed, unfilled outline of the rectangle, for a cutting entity.</summary>
        public static PolyLine CreateCutOutRectanglePolyline(Rect bounds)
        {
            var line = new PolyLine();
            line.Points.Add(bounds.TopLeft);
            line.Points.Add(bounds.TopRight);
            line.Points.Add(bounds.BottomRight);
            line.Points.Add(bounds.BottomLeft);
            line.Closed = true;
            line.Filled = false;
            return line;
        }

        public static Rect GetCutOverlapBorder(Rect bounds)
        {
            return GetCutOverlapBorder(bounds, OverlapPlacement.All);
        }

        /// <summary>The rectangle grown by the cut overlap on the given sides.</summary>
        public static Rect GetCutOverlapBorder(Rect bounds, OverlapPlacement placement)
        {
            double left = bounds.Left - ((placement & OverlapPlacement.BorderLeft) != 0 ? CutOverlap : 0);
            double top = bounds.Top - ((placement & OverlapPlacement.BorderTop) != 0 ? CutOverlap : 0);
            double right = bounds.Right + ((placement & OverlapPlacement.BorderRight) != 0 ? CutOverlap : 0);
            double bottom = bounds.Bottom + ((placement & OverlapPlacement.BorderBottom) != 0 ? CutOverlap : 0);
            return new Rect(new Point(left, top), new Point(right, bottom));
        }
    }
}
