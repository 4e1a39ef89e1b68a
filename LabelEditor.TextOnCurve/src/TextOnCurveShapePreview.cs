/*
 * Keeps a half-opacity preview of a text-on-curve entity while it is being drawn or resized.
 * CloneLabelEntity works on a clone of the shape's entity and loads the three curve points in
 * dots, along with the text settings. UpdatePosition replaces one point, chosen by handle type.
 * RebuildTextAndArc then regenerates the entity's polylines from the current points. The Points
 * list holds dots, while entity positions and polyline points are in inches.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.LabelEditor;
using PrintEngine.UDF;
using PrintEngine.BuildUDF;

namespace LabelEditor.TextOnCurve
{
    public class TextOnCurveShapePreview : ShapePreviewBase
    {
        private PolyPolyLineEntity PolyPolyLineEntity
        {
            get
            {
                return LabelEntity as PolyPolyLineEntity;
            }
        }


        #region Points
        /// <summary>
        /// Point1 to Point3 index straight into Points, so they assume the list already holds three
        /// entries, as it does after CloneLabelEntity.
        /// </summary>
        public Point Point1 {
            get { return Points[0]; }
            private set { Points[0] = value; }
        }
        public Point Point2
        {
            get { return Points[1]; }
            private set { Points[1] = value; }
        }
        public Point Point3
        {
            get { return Points[2]; }
            private set { Points[2] = value; }
        }
        #endregion

        #region Text Settings
        /// <summary>
        /// Copied once in CloneLabelEntity and passed unchanged to every rebuild.
        /// </summary>
        private string Text { get; set; }
        private string FontFamily { get; set; }
        private double FontSize { get; set; }
        private TextAlignment Justification { get; set; }
        #endregion

        private TextOnCurveOrientation TextOrientation { get; set; }

        public override void Draw(SyranexDrawingContext drawingContext)
        {
            if (LabelEntity != null)
            {
                // Pushing and popping the opacity around the render keeps the half-strength effect
                // from reaching later drawing.
                drawingContext.PushOpacity(0.5);

                var renderer = PrintEngine.Renderers.RendererFactory.GetRenderer(LabelEntity.TypeId);

                PrintEngine.Renderers.RenderOverride renderOverrides = new PrintEngine.Renderers.RenderOverride();

                renderOverrides.DrawTransparentBackground = true;

                renderer.Render(drawingContext, LabelEntity, PrintEngine.Renderers.DrawMode.Screen, renderOverrides);

                drawingContext.Pop();
            }
            else
            {
                // With no entity yet, fall back to the base preview drawing.
                base.Draw(drawingContext);
            }
        }

        public override void OffsetPreview(double offsetX, double offsetY)
        {
            base.OffsetPreview(offsetX, offsetY);

            // Keeps the entity position, in inches, in step with the preview Position, in dots,
            // after the base offset.
            LabelEntity.Position = Position.DotsToInches();
        }

        public override void CloneLabelEntity(IShape shape)
        {
            LabelEntity = shape.LabelEntity.Clone();
            // The `as` cast yields null for any other shape type, and the point copies below would
            // then throw.
            TextOnCurveShape textOnCurveShape = shape as TextOnCurveShape;
            OriginalShape = shape;

            // Converted from the shape's inches to dots, in the order First, Second, Third, to
            // match ArcHandleType.
            Points.Clear();
            Points.Add(textOnCurveShape.Point1.InchesToDots());
            Points.Add(textOnCurveShape.Point2.InchesToDots());
            Points.Add(textOnCurveShape.Point3.InchesToDots());
            Text = textOnCurveShape.Text;
            FontFamily = textOnCurveShape.FontFamily;
            FontSize = textOnCurveShape.FontSize;
            Justification = textOnCurveShape.TextAlignment;
            TextOrientation = textOnCurveShape.TextOrientation;
        }

        public override void UpdatePosition(object handleTag, Point thePoint)
        {
            // The tag must be an ArcHandleType; rebuilding after each update makes the preview
            // follow the drag.
            UpdateKeyPoints((ArcHandleType)handleTag, thePoint);
            RebuildTextAndArc();
        }

        private void UpdateKeyPoints(ArcHandleType handleType, Point point)
        {
            switch (handleType)
            {
                case ArcHandleType.First:
                    Point1 = point;
                    break;
                case ArcHandleType.Second:
                    Point2 = point;
                    break;
                case ArcHandleType.Third:
                    Point3 = point;
                    break;
                default:
                    // Only the three defined handle types are supported.
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// 1. Build Text
        /// 2. Build Polyline as backdrop
        /// </summary>
        public void RebuildTextAndArc()
        {
            Point pnt1, pnt2, pnt3;
            // Padding the missing points lets the arc be computed while fewer than three points
            // have been placed.
            PreparePoints(out pnt1, out pnt2, out pnt3);

            Point arcCenter = new Point(); double arcRadius = 0; IList<Point> figures = null;
            // The arc is computed in inches. A nonzero result means no arc point list was
            // produced.
            int result = PolyLineHelper.ArcFrom3Points(pnt1.DotsToInches(), pnt2.DotsToInches(), pnt3.DotsToInches(), out arcCenter, out arcRadius, out figures);
            if (result != 0)
            {
                // Fall back to the three points themselves when no arc was built.
                figures = new List<Point>();
                figures.Add(pnt1.DotsToInches());
                figures.Add(pnt2.DotsToInches());
                figures.Add(pnt3.DotsToInches());
            }

            // Create the polyline preview.
            PolyLine polyline = new PolyLine();
            polyline.Filled = false;
            polyline.Closed = false;
            polyline.StrokeColor = Colors.Green;
            polyline.Thickness = .01;
            polyline.Points.AddRange(figures);

            // Clearing first stops text and backdrop polylines from earlier rebuilds from piling
            // up.
            PolyPolyLineEntity.PolyLines.Clear();

            if (OriginalShape != null)
            {
                // Text is rebuilt only when an original shape was cloned. This call takes dot
                // points, unlike the arc call above.
                TextOnCurveHelper.RebuildEntity(PolyPolyLineEntity, pnt1, pnt2, pnt3, Text, FontFamily, FontSize, Justification, TextOrientation);
            }

            // Shifting by the negative entity position makes the backdrop's absolute inch points
            // relative to the entity.
            polyline.AdjustPosition(-PolyPolyLineEntity.Position.X, -PolyPolyLineEntity.Position.Y);
            PolyPolyLineEntity.PolyLines.Add(polyline);
            // The preview's dot Position is read back from the entity after the rebuild.
            Position = PolyPolyLineEntity.Position.InchesToDots();
        }

        private void PreparePoints(out Point point1, out Point point2, out Point point3)
        {
            Point result;
            // Example: with Points [(10,10), (40,20)], pnt1 is (10,10) and both pnt2 and pnt3 are
            // (40,20). With no points, all three are the origin.
            switch (Points.Count)
            {
                case 0:
                    result = new Point();
                    point1 = result;
                    point2 = result;
                    point3 = result;
                    break;

                case 1:
                    result = Points[0];
                    point1 = result;
                    point2 = result;
                    point3 = result;
                    break;

                case 2:
                    point1 = Points[0];
                    result = Points[1];
                    point2 = result;
                    point3 = result;
                    break;

                case 3:
                    point1 = Points[0];
                    point2 = Points[1];
                    point3 = Points[2];
                    break;

                default:
                    // More than three points is not supported.
                    throw new NotSupportedException();
            }
        }
    }
}
