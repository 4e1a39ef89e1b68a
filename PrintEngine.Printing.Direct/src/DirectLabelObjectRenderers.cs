/*
 * Turns label entities into cut paths for a direct-output printer. DirectRenderersFactory picks a
 * renderer by the entity's TypeId. The rectangle renderer scales its four corners by the
 * DirectRenderData factors and rotates them about its own centre. It then rotates them about any
 * group anchor the zone container renderer has stored on renderData, maps them to the page with
 * DirectPrintUtilityFunctions and sends them to the cut generator. The rich text renderer lays out
 * the text with the shared text helpers, turns the outline geometry into a poly-polyline entity
 * and hands that back to the factory for rendering.
 */
namespace PrintEngine.Printing.Direct
{
    using System;
using System.Windows.Media.Imaging;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using PrintEngine.UDF;
using PrintEngine.Renderers;
    using PrintEngine.Common;
    using PrintEngine.Common.Framework.Extensions;

    //// Contains the logic to calculate the cutting path.

    //// Points
    ////               p1            p2
    ////                +------------+
    ////                |            |
    ////                |            |
    ////                |            |
    ////                +------------+
    ////               p4            p3
    ////
    ////  When scanning a points its flush from upper left corner.  i.e., p1.y this is top left corner y axis, x axis is not impacted by this
    public class DirectRectangleRenderer : IDirectLabelObjectRenderer
    {
        /// <summary>
        /// Compared with labelEntity.TypeId before rendering; the same value is the rectangle entry
        /// in DirectRenderersFactory.
        /// </summary>
        private Guid SupportedTypeId = new Guid("2B0AA1D3-9929-4dca-8D3D-278440B6CAD6");

        public void Render(EntityBase labelEntity, DirectRenderData renderData)
        {
            if (labelEntity == null)
            {
                throw new ArgumentNullException("LabelObject", "LabelObject cannot be null.");
            }

            if (labelEntity.TypeId != this.SupportedTypeId)
            {
                throw new NotSupportedException();
            }

            // The TypeId check is the only guard before this cast, so any entity carrying this
            // TypeId must be a RectangleEntity for the next line to work.
            var rect = labelEntity as RectangleEntity;
            // Width, height and position are multiplied by xUPI/yUPI, while renderData.Location is
            // added unscaled, so Location is already in the scaled units; e.g. Position.X 0.5,
            // Width 2, xUPI 300 and Location.X 10 give a left edge of 160 and a right edge of 760.
            var width = rect.Width * renderData.xUPI;
            var height = rect.Height * renderData.yUPI;

            var location = new Point();
            location.X = renderData.Location.X + rect.Position.X * renderData.xUPI;
            location.Y = renderData.Location.Y + rect.Position.Y * renderData.yUPI;

            Point[] entityPoints = new Point[4];
            entityPoints[0].X = location.X;
            entityPoints[0].Y = location.Y;
            entityPoints[1].X = location.X + width;
            entityPoints[1].Y = location.Y;
            entityPoints[2].X = location.X + width;
            entityPoints[2].Y = location.Y + height;
            entityPoints[3].X = location.X;
            entityPoints[3].Y = location.Y + height;

           // The entity's own rotation turns the corners about the rectangle's centre first. A
           // group rotation afterwards turns the already rotated shape as a whole. Rotations about
           // different centres do not commute, so swapping the two steps would place a rotated
           // rectangle differently inside a rotated group.
           if (rect.Rotation != 0)
            {
                Point entityRotationAnchor = new Point();
                entityRotationAnchor.X = location.X + width / 2.0;
                entityRotationAnchor.Y = location.Y + height / 2.0;

                DirectPrintUtilityFunctions.RotateEntityPoints(entityPoints, entityPoints.Length, rect.Rotation, entityRotationAnchor);
            }

            // groupEntityRotationAngle and its anchor are set by DirectZoneContainerEntityRenderer
            // while it renders the members of a rotated container.
            if (renderData.groupEntityRotationAngle != 0.0)
            {
                DirectPrintUtilityFunctions.RotateEntityPoints(
                    entityPoints,
                    entityPoints.Length,
                    renderData.groupEntityRotationAngle,
                    renderData.groupEntityRotationAnchor);
            }

            // Orientation and start-corner mapping run after both rotations, so the rotations act
            // in label coordinates and the page flips apply to the final shape.
            DirectPrintUtilityFunctions.AdjustEntityPoints(entityPoints, entityPoints.Length, renderData);

            System.Drawing.Point[] outEntityPoints = new System.Drawing.Point[entityPoints.Length];
            // Rounding to whole System.Drawing points is the last step; outEntityPoints is sized
            // from entityPoints, so every corner gets written.
            DirectPrintUtilityFunctions.FinalizeCutPoints(entityPoints, entityPoints.Length, outEntityPoints);

            renderData.CdplGenerator.CutPath(renderData, outEntityPoints, outEntityPoints.Length, true);
        }
    }

    public class DirectRichTextRenderer : IDirectLabelObjectRenderer
    {
        private Guid SupportedTypeId = new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66");

        public void Render(EntityBase labelEntity, DirectRenderData renderData)
        {
            if (labelEntity == null)
            {
                throw new ArgumentNullException("LabelObject", "LabelObject cannot be null.");
            }

            if (labelEntity.TypeId != this.SupportedTypeId)
            {
                throw new NotSupportedException();
            }

            var richText = labelEntity as RichTextEntity;
            // Position, width and height are scaled by 96.0 for the layout helpers, while the
            // outline points pass through DotsToInches on their way into the poly-polyline.
            var xCoord = richText.Position.X * 96.0d;
            var yCoord = richText.Position.Y * 96.0d;

            RichTextDocument document = null;
            // The edits below work on what Clone returns, not on richText.Value itself.
            document = richText.Value.Clone();

            if (richText.DisableMultiLine)
            {
                document.CollapseDownToOneParagraph();
            }

            if (richText.Underline6And9)
            {
                CommonTextHelper.Underline6And9(document);
            }

            // Layout runs at the width divided by the expansion factor, and the outline is later
            // stretched horizontally by that same factor. For example, 150 percent and a width of
            // 2 give 192 / 1.5 = 128 for layout, and Resize(1.5, 1.0) brings it back to 192. A
            // percentage of 0 makes this division give infinity, or NaN for a zero width, rather
            // than throw.
            var expansion = richText.ExpandCondensePercentage / 100.0;
            var width = richText.Width * 96.0;

            double? layoutWidth = width / expansion;
            // Wrapping is off unless IsWrapText is set; with it set, Collapse chooses
            // WrapWithOverflow and otherwise Wrap is used.
            var mode = richText.IsWrapText
                           ? (richText.Collapse ? TextWrapping.WrapWithOverflow : TextWrapping.Wrap)
                           : TextWrapping.NoWrap;
            
            var textMetrics = CommonTextHelper.CalculateTextMetrics(document, mode, layoutWidth);

            var textLayoutRect = new Rect(xCoord, yCoord, width, richText.Height * 96.0);
            // Center adds half the spare height and Bottom adds all of it; e.g. a height of 1 (96
            // after scaling) and a text height of 40 add 28 for Center and 56 for Bottom.
            if (richText.VerticalTextAlignment == VerticalAlignment.Center)
            {
                yCoord += ((richText.Height*96.0) - textMetrics.Height) / 2.0;
            }
            else if (richText.VerticalTextAlignment == VerticalAlignment.Bottom)
            {
                yCoord += (richText.Height * 96.0) - textMetrics.Height;
            }


            var geometry = CommonTextHelper.GetTextOutlinesGeometry(
                richText, mode, textMetrics, textLayoutRect, true);

            var polyPolyLine = this.CreatePolyPolyLineFromPathGeometry(geometry);
            polyPolyLine.Rotation = labelEntity.Rotation;

            ////// Resize the polyline in case the rich text object is expanded or condensed
            polyPolyLine.Resize(expansion, 1.0);

            // Rotation and the horizontal resize are set on the new entity before the factory
            // picks a renderer by that entity's TypeId.
            var renderer = DirectRenderersFactory.GetRenderer(polyPolyLine);
            renderer.Render(polyPolyLine, renderData);
        }

        /// <summary>
        /// Each figure of the outline becomes one closed, filled polyline of thickness 0.01. A
        /// LineSegment adds its end point and a PolyLineSegment adds all its points. A
        /// PolyBezierSegment adds its control and end points as plain vertices, so curves become
        /// straight runs through them. Any other segment type adds nothing.
        /// </summary>
        private PolyPolyLineEntity CreatePolyPolyLineFromPathGeometry(PathGeometry pathGeometry)
        {
            PolyPolyLineEntity polyPolyLine = new PolyPolyLineEntity();

            foreach (PathFigure figure in pathGeometry.Figures)
            {
                PolyLine polyLine = new PolyLine();
                polyLine.Points.Clear();
                polyLine.Points.Add(figure.StartPoint.DotsToInches());

                foreach (PathSegment segment in figure.Segments)
                {
                    if (segment is LineSegment)
                    {
                        LineSegment ls = (LineSegment)segment;
                        polyLine.Points.Add(ls.Point.DotsToInches());
                    }
                    else if (segment is PolyLineSegment)
                    {
                        PolyLineSegment pline = (PolyLineSegment)segment;
                        for (int n = 0; n < pline.Points.Count; n++)
                        {
                            polyLine.Points.Add(pline.Points[n].DotsToInches());
                        }
                    }
                    else if (segment is PolyBezierSegment)
                    {
                        PolyBezierSegment pbezier = (PolyBezierSegment)segment;
                        for (int n = 0; n < pbezier.Points.Count; n++)
                        {
                            polyLine.Points.Add(pbezier.Points[n].DotsToInches());
                        }
                    }
                }

                // Closed is set below, so a last point equal to the start would repeat the closing
                // edge and is dropped. A figure holding only its start point loses that point and
                // is added as an empty polyline.
                if (polyLine.Points.Count > 0)
                {
                    if (polyLine.Points[0] == polyLine.Points[polyLine.Points.Count - 1])
                    {
                        polyLine.Points.RemoveAt(polyLine.Points.Count - 1);
                    }
                }

                polyLine.Closed = true;
                polyLine.Filled = true;
                polyLine.Thickness = 0.01;
                polyPolyLine.AddPolyLine(polyLine);
            }

            return polyPolyLine;
        }
    }

    public class DirectRenderersFactory
    {
        /// <summary>
        /// Each call builds a new renderer instance. The checks compare TypeId with fixed values,
        /// and three of them equal the SupportedTypeId fields of the rich text, rectangle and zone
        /// container renderers. Any unmatched TypeId falls through to DirectDefaultRenderer. A null
        /// entity throws NullReferenceException at the first comparison.
        /// </summary>
        public static IDirectLabelObjectRenderer GetRenderer(EntityBase labelEntity)
        {
            if (labelEntity.TypeId == new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"))
            {
                return new DirectRichTextRenderer();
            }

            if (labelEntity.TypeId == new Guid("2B0AA1D3-9929-4dca-8D3D-278440B6CAD6"))
            {
                return new DirectRectangleRenderer();
            }

            if (labelEntity.TypeId == new Guid("013E87E5-604E-4e45-A7A4-F12DCC08DCA3"))
            {
                return new DirectLineRenderer();
            }

            if (labelEntity.TypeId == new Guid("3ED3AD31-8011-4d20-B127-51BC56A0BED3"))
            {
                return new DirectPolyPolyLineRenderer();
            }

            if (labelEntity.TypeId == new Guid("71240d61-b38d-4dc4-92bb-25aa34e9f5ed"))
            {
                return new DirectGroupEntityRenderer();
            }

            if (labelEntity.TypeId == new Guid("43186070-E858-4A40-AFBC-25245C4823F6"))
            {
                return new DirectZoneContainerEntityRenderer();
            }

            return new DirectDefaultRenderer();
        }
    }
}
