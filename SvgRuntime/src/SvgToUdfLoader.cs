// SvgRuntime (missing product assembly), written from its callers: reads an SVG document and turns
// each visual element into poly-polylines of one flattened group entity, in inches (96 SVG px = 1 in).
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows;
using PrintEngine.UDF;
using Svg;

namespace SvgRuntime
{
    public class SvgToUdfLoader
    {
        /// <summary>
        /// Coordinates and stroke widths are divided by this, so 48 px becomes 0.5 in.
        /// </summary>
        private const double PixelsPerInch = 96.0;

        public GroupEntity LoadToFlattenedEntity(Stream stream, DisplaySetting displaySetting, TextRenderSetting textRenderSetting)
        {
            var document = SvgDocument.Open<SvgDocument>(stream);
            var group = new GroupEntity();

            // Descendants walks the whole tree, so elements nested in groups are still reached
            // here.
            foreach (var element in document.Descendants().OfType<SvgVisualElement>())
            {
                // Groups only carry their children, whose own paths are read.
                if (element is SvgGroup || !element.Visible)
                    continue;

                // Flatten rewrites a path in place, so it runs on a copy and the element's own
                // path is left as it was.
                using (GraphicsPath path = element.Path(null)?.Clone() as GraphicsPath)
                {
                    if (path == null || path.PointCount == 0)
                        continue;

                    using (Matrix matrix = GetTransform(element))
                    {
                        // The transform is applied before curves are approximated, so the 0.1
                        // tolerance is in transformed pixels: 0.1 / 96, about 0.001 in.
                        path.Flatten(matrix, 0.1f);
                    }

                    var entity = ToEntity(path, element);
                    if (entity != null)
                        group.AddEntity(entity);
                }
            }

            return group;
        }

        /// <summary>
        /// Appending walks outward, so a point goes through the element's own transform first, then
        /// each ancestor's. A child with translate(10,0) inside a group with scale(2) maps (1,0) to
        /// (11,0), then to (22,0). The caller disposes the result.
        /// </summary>
        private static Matrix GetTransform(SvgElement element)
        {
            var matrix = new Matrix();
            for (SvgElement current = element; current != null; current = current.Parent)
            {
                if (current.Transforms != null && current.Transforms.Count > 0)
                {
                    using (Matrix own = current.Transforms.GetMatrix())
                    {
                        matrix.Multiply(own, MatrixOrder.Append);
                    }
                }
            }

            return matrix;
        }

        private static PolyPolyLineEntity ToEntity(GraphicsPath path, SvgVisualElement element)
        {
            var fill = element.Fill as SvgColourServer;
            var stroke = element.Stroke as SvgColourServer;
            // Only a solid colour with non-zero alpha counts as a fill. Any other paint server
            // leaves the figure unfilled.
            bool filled = fill != null && fill != SvgPaintServer.None && fill.Colour.A > 0;
            // 2 px becomes 2 / 96, about 0.021 in. The element's transform does not scale this
            // width.
            double thickness = stroke != null && stroke != SvgPaintServer.None ? element.StrokeWidth.Value / PixelsPerInch : 0.0;

            var entity = new PolyPolyLineEntity();
            var points = path.PathPoints;
            var types = path.PathTypes;
            var figure = new List<Point>();
            bool closed = false;

            for (int i = 0; i < points.Length; i++)
            {
                var type = (PathPointType)types[i];
                // A Start point opens a new figure, so the one gathered so far is emitted first.
                if ((type & PathPointType.PathTypeMask) == PathPointType.Start && figure.Count > 0)
                {
                    AddFigure(entity, figure, closed, filled, thickness, fill, stroke);
                    figure = new List<Point>();
                    closed = false;
                }

                figure.Add(new Point(points[i].X / PixelsPerInch, points[i].Y / PixelsPerInch));
                // CloseSubpath marks the last point of a figure that the path closes itself.
                if ((type & PathPointType.CloseSubpath) != 0)
                    closed = true;
            }

            // The last figure has no Start after it, so it is emitted here. Null when no figure
            // kept two points.
            AddFigure(entity, figure, closed, filled, thickness, fill, stroke);
            return entity.PolyLines.Count > 0 ? entity : null;
        }

        private static void AddFigure(PolyPolyLineEntity entity, List<Point> figure, bool closed, bool filled, double thickness,
            SvgColourServer fill, SvgColourServer stroke)
        {
            // A figure with one point has no segment and is dropped.
            if (figure.Count < 2)
                return;

            // A filled figure is always closed, even when its path did not close it.
            var line = new PolyLine
            {
                Points = figure,
                Closed = closed || filled,
                Filled = filled,
                Thickness = thickness,
            };
            if (filled)
                line.FillColor = ToColor(fill.Colour);
            // Stroke colour is set only for a solid stroke; other paint servers leave it unset.
            if (stroke != null && stroke != SvgPaintServer.None)
                line.StrokeColor = ToColor(stroke.Colour);

            entity.AddPolyLine(line);
        }

        private static System.Windows.Media.Color ToColor(System.Drawing.Color colour)
        {
            // Channels are copied one to one, alpha included.
            return System.Windows.Media.Color.FromArgb(colour.A, colour.R, colour.G, colour.B);
        }
    }
}
