using System;
using System.Windows;
using System.Windows.Input;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.UDF;
using PrintEngine.BuildUDF;
using EntityFactory = PrintEngine.UDF.EntityFactory;

namespace LabelEditor.TextOnCurve
{
    /// <summary>
    /// Draws text on a curve from three clicks. The first click adds two points, so the second one
    /// follows the mouse, and the third click adds the final point.
    /// </summary>
    public class TextOnCurveTool : ToolBase, IInterruptableTool
    {
        /// <summary>
        /// Gets the unique identifier of the tool.
        /// </summary>
        public static Guid ToolGuid = new Guid("{220D10C6-7113-4949-AE8E-EEB6ABA03A37}");
        private const double DefaultLineThickness = 1;
        /// <summary>
        /// Counts the mouse downs in the current drawing; the shape is only committed once it
        /// reaches 3.
        /// </summary>
        int pointsCount = 0;

        /// <summary>
        /// Gets or sets the shape preview.
        /// </summary>
        private TextOnCurveShapePreview ShapePreview
        {
            get; 
            set;
        }

        /// <summary>
        /// Called when the mouse is down.
        /// </summary>
        /// <param name="e">The instance containing the event data.</param>
        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            Point currentPosition = e.GetPosition(CurrentLabel);
            // The point is snapped before the zone check, so the snapped point is the one tested.
            currentPosition = CurrentLabel.SnapPointToGrid(currentPosition);

            // Don't allow starting drawing outside the zone.
            if (!CurrentLabel.ZoneContains(currentPosition))
            {
                return;
            }

            if (ShapePreview == null)
            {
                ShapePreview = (TextOnCurveShapePreview)ShapePreviewFactory.GetShape(ToolGuid);
            }

            // After the first click there are two points. A second click leaves the count at 2 but
            // moves to the next point, and the third click adds the third point. The count is
            // never 1 here.
            switch (ShapePreview.Points.Count)
            {
                case 0:
                    {
                        CurrentEditorSurface.CloseOpenShapes();
                        CurrentEditorSurface.DeselectAllShapes();

                        ShapePreview.Points.Add(currentPosition);
                        // The second copy is the point that OnMouseMove overwrites, so the preview
                        // follows the cursor before the next click.
                        ShapePreview.Points.Add(currentPosition);

                        // Create the label object once.
                        ShapePreview.LabelEntity = EntityFactory.GetLabelObject(ToolGuid);
                        ShapePreview.LabelEntity.ParentRegion = CurrentLabel.Region;
                        // Initialize must run after ParentRegion is set, because it relies on the
                        // region for drawing attributes and units.
                        ShapePreview.LabelEntity.Initialize(); // move after above because need to init drawing attributes & units
                        ShapePreview.Rotation = 0;
                        ShapePreview.RebuildTextAndArc();
                        CurrentLabel.AddPreviewShape(ShapePreview);
                        // Stops the active label from changing while a curve is half drawn.
                        AllowCurrentLabelToChange = false;
                        AnchorPoint = currentPosition;
                        break;
                    }
                case 2:
                    {
                        ShapePreview.Points.Add(currentPosition);
                        break;
                    }
            }

            pointsCount++;
        }


        /// <summary>
        /// Called when the mouse is moved.
        /// </summary>
        /// <param name="e">The instance containing the event data.</param>
        public override void OnMouseMove(MouseEventArgs e)
        {
            if (ShapePreview == null)
            {
                return;
            }

            Point currentPosition = e.GetPosition(CurrentLabel);
            currentPosition = CurrentLabel.SnapPointToGrid(currentPosition);
            // Unlike the mouse down, moves are also clamped to the label, so the point being
            // dragged cannot leave it.
            currentPosition = CurrentLabel.ConstrainPointToLabel(currentPosition);

            // On each off the first two mouse ups, update the drawing with a moving mouse handle
            if (pointsCount < 3)
            {
                if(ShapePreview.Points.Count > 0)
                    ShapePreview.Points[ShapePreview.Points.Count - 1] = currentPosition;
                ShapePreview.RebuildTextAndArc();
                ShapePreview.Draw();

                // Show ruler track lines.
                UpdateRulerObjectTrackLineEventArgs args = new UpdateRulerObjectTrackLineEventArgs(
                                                    PrintEngine.LabelEditor.Label.UpdateRulerObjectTrackLineEvent,
                                                    CurrentLabel,
                                                    ShapePreview.Bounds,
                                                    true); // need it for the 'reorientation'
                CurrentLabel.RaiseEvent(args);
            }
        }

        /// <summary>
        /// Called when previously pressed button of mouse is released.
        /// </summary>
        /// <param name="e">The instance containing the event data.</param>
        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            // Mouse ups after the first and second clicks do nothing; only the third one finishes
            // the shape.
            if (pointsCount != 3)
            {
                return;
            }

            // This cast assumes ShapeFactory returns a TextOnCurveShape for this tool's guid.
            TextOnCurveShape shape = CreateShapeFromPoints(CurrentLabel, ShapePreview.Points) as TextOnCurveShape;
            shape.RebuildPolylines();

            FinishMouseUp(ShapePreview, shape, CurrentLabel);

            ShapePreview = null;
            AllowCurrentLabelToChange = true;

            // Hide ruler track lines.
            UpdateRulerObjectTrackLineEventArgs args = new UpdateRulerObjectTrackLineEventArgs(
                                                    PrintEngine.LabelEditor.Label.UpdateRulerObjectTrackLineEvent,
                                                    CurrentLabel,
                                                    Rect.Empty,
                                                    false);
            CurrentLabel.RaiseEvent(args);

            // After one curve is placed, the editor goes back to the pointer tool.
            Label.CurrentTool = ToolFactory.GetTool(PointerTool.ToolGuid);
            CurrentEditorSurface.Cursor = Label.CurrentTool.GetToolCursor(e);
            pointsCount = 0;
        }

        /// <summary>
        /// Gets the cursor associated with a tool.
        /// </summary>
        /// <returns></returns>
        public override Cursor GetToolCursor()
        {
            return Cursors.Cross;
        }

        protected override bool IsShapeValid()
        {
            // Zero width or height counts as invalid in addition to the base checks.
            return base.IsShapeValid() && !(ShapePreview.Height == 0) && !(ShapePreview.Width == 0);
        }

        /// <summary>
        /// Determines whether it's a drawing tool or not.
        /// </summary>
        /// <returns></returns>
        public override bool IsDrawTool()
        {
            //It's a draw tool for sure.
            return true;
        }

        /// <summary>
        /// Returns the shape for the given toolid from the label entity.
        /// </summary>
        /// <param name="points">The list of points that define the shape.</param>
        /// <returns>The shape from the calculated points.</returns>
        public override IShape CreateShapeFromPoints(Label label, System.Collections.Generic.IList<Point> points)
        {
            if (points.Count != 3)
            {
                // Exactly three points are required, since they are the arc's first, middle and
                // last points.
                throw new ArgumentException("Argument 'points' must contain 3 points", "points");
            }

            // Create the object
            PolyPolyLineEntity polyPolyLineEntity = (PolyPolyLineEntity)EntityFactory.GetLabelObject(ToolGuid);
            label.EditorSurfaceProperties.DefaultProperties.Apply(polyPolyLineEntity);
            polyPolyLineEntity.ParentRegion = label.Region;
            polyPolyLineEntity.Initialize();

            // Position is the top-left of the three points' bounding box, for example (10,40),
            // (30,5), (50,20) gives (10,5).
            polyPolyLineEntity.Position = GetTopLeftPosition(points).DotsToInches();
            polyPolyLineEntity.IsClosed = true;
            polyPolyLineEntity.IsFilled = true;
            // Closed, filled and with the back color set to the fore color, so the glyph outlines
            // render as solid text.
            polyPolyLineEntity.BackColor = polyPolyLineEntity.ForeColor;
            polyPolyLineEntity.LineThickness = DefaultLineThickness.DotsToInches();

            var adapter = new TextOnCurveAdapter(polyPolyLineEntity);

            // Defaults are only written when the key is missing, so values already applied from
            // the label's default properties are kept.
            if (!polyPolyLineEntity.ContainsStringPropertyKey("TextOnCurveTextKey")) { adapter.Text = "Sample text"; }
            if (!polyPolyLineEntity.ContainsStringPropertyKey("TextOnCurveFontFamilyKey")) { adapter.FontFamily = "Arial"; }
            if (!polyPolyLineEntity.ContainsDoublePropertyKey("TextOnCurveFontSizeKey")) { adapter.FontSize = 24; }
            if (!polyPolyLineEntity.ContainsStringPropertyKey("TextOnCurveTextAlignmentKey")) { adapter.TextAlignment = TextAlignment.Left; }
            if (!polyPolyLineEntity.ContainsStringPropertyKey("TextOnCurveOrientationKey")) { adapter.TextOrientation = TextOnCurveOrientation.Above; }
            adapter.Point1 = points[0].DotsToInches();
            adapter.Point2 = points[1].DotsToInches();
            adapter.Point3 = points[2].DotsToInches();

            // Create the shape.
            return ShapeFactory.GetShape(ToolGuid, polyPolyLineEntity, label.LabelNumber);
        }

        /// <summary>
        /// Given a list of points, return the topL position of their bounding box
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        private Point GetTopLeftPosition(System.Collections.Generic.IList<Point> points)
        {
            // Assumes at least one point; CreateShapeFromPoints only calls this after checking
            // there are three.
            double minX = points[0].X;
            double minY = points[0].Y;
            for (int i = 1; i < points.Count; i++)
            {
                if (points[i].X < minX)
                { minX = points[i].X; }
                if (points[i].Y < minY)
                { minY = points[i].Y; }
            }
            return new Point(minX, minY);
        }

        public void Interrupt()
        {
            // Resets the click count and removes the preview, so the next click starts a new
            // curve.
            if (ShapePreview == null) { return; } // We didn't move so we haven't 'started'

            pointsCount = 0;
            CurrentLabel.RemoveVisualFromLabel(ShapePreview);
            ShapePreview = null;
        }
    }
}
