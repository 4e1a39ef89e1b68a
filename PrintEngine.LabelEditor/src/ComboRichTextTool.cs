using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

using PrintEngine.LabelProperties;
using PrintEngine.UDF.Extensions;
using PrintEngine.Common.Framework.Extensions;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Text tool that drags out a wrapped text box, or makes a single-line text box on a click,
    /// then switches back to the pointer tool.
    /// </summary>
    public class ComboRichTextTool : WrapRichTextTool
    {
        public static readonly Guid ToolGuid =
            new Guid("50894B94-15D6-48CA-B921-C47C46DD2ED2");

        public ComboRichTextTool()
            : base()
        {
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            // If we have a shape preview, update the preview for the next draw operation
            Point currentMousePosition = e.GetPosition(CurrentLabel);

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (ShapePreview != null)
                {
                    // Snapping is done before clamping, so a snapped point can never leave the
                    // label.
                    currentMousePosition = CurrentLabel.SnapPointToGrid(currentMousePosition);

                    if (CurrentLabel.ConstrainObjectsOnLabel)
                    {
                        // Keep the current position on the label
                        // Stay within the bounds of the label
                        currentMousePosition = CurrentLabel.ConstrainPointToLabel(currentMousePosition);
                    }

                    // Rect normalizes the two corners, so dragging up or to the left still gives a
                    // positive width and height.
                    Rect rect = new Rect(AnchorPoint, currentMousePosition);

                    // Update the preview position and size
                    ShapePreview.Position = rect.TopLeft;
                    ShapePreview.Width = rect.Width;
                    ShapePreview.Height = rect.Height;

                    // refresh the overlay preview
                    ShapePreview.Draw();

                    CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent,
                            CurrentLabel, this.ShapePreview.RotatedBounds, true));
                }
            }
        }

        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            // Select the edited shape and make it come to the front
            Point position = e.GetPosition(CurrentLabel);

            // Stay within the bounds of the label
            position = CurrentLabel.ConstrainPointToLabel(position);

            // When constraining is on, a release outside the zone creates nothing.
            if (CurrentLabel.ConstrainObjectsOnLabel && CurrentLabel.ZoneContains(position) ||
                CurrentLabel.ConstrainObjectsOnLabel == false)
            {
                CurrentEditorSurface.CloseOpenShapes();
                CurrentEditorSurface.DeselectAllShapes();

                // These two lines are needed to compensate for a mysterious 8 dots of height and
                // a mysterious movement to the right of 4 dots.  They are not in the drawing and used
                // to exist somewhere in the bowels of the Lumberjack Label Editor View Engine.
                // Our label world View engine does not have these issues.  The WYSIWYG here and on the
                // printer output match up with 100% accuracy.  So, we fixed these annoying bugs here.
                position.Offset(0, -8);

                // Clamped after the -8 offset, which could push Y below zero.
                if (position.X < 0)
                {
                    position.X = 0;
                }

                if (position.Y < 0)
                {
                    position.Y = 0;
                }

                IShape shape = null;

                // If the bounding box is too small, create a WrapRichTextShape 
                // in the appropriate place with a default bounding box.  The shape 
                // will later adjust its bounding box during the FitText operation 
                // that happens later.
                if ((Math.Abs(position.X - AnchorPoint.X) > 5) &&
                    (Math.Abs(position.Y - AnchorPoint.Y) > 5))
                {
                    Rect rect = new Rect(AnchorPoint, position);

                    double rotationInRads = GetLabelViewRotationAdjust();

                    // Undoes the label view rotation so that the rectangle is stored in unrotated
                    // label inches.
                    Rect dotsRect = rotationInRads == 0 ? rect.DotsToInches() :
                        rect.Rotate(-rotationInRads).DotsToInches();

                    // conver to inches and create a new paragraph containing one text run
                    shape = CreateShapeFromRect(CurrentLabel, dotsRect);

                    // Wrap the text for this entity since the user dragged out a bounding box 
                    // large enough to contain the text.
                    RichTextShape rts = shape as RichTextShape;
                    if (rts != null)
                    {
                        rts.IsWrapText = true;
                    }

                    AdjustShapeForLabelViewRotation(shape);
                }
                else
                {
                    // just a single click operation created the shape.
                    IList<Point> points = new List<Point>() { position.DotsToInches() };

                    // This rich text shape will be edited, so we need to set the 
                    // AutoFit and Wrap properties.
                    shape = CreateShapeFromPoints(CurrentLabel, points);

                    RichTextShape rts = shape as RichTextShape;
                    if (rts != null)
                    {
                        rts.IsWrapText = false;
                    }

                    // Explicitly turn off AutoFit for single line text shapes.
                    //
                    //   Note: Cases back in the terrible Lumberjack land where single click
                    //   rich text shape creation, when followed immediately by a single click
                    //   selection with the pointer tool, would result in the text blowing up
                    //   to really big sizes.  Turning off AutoFit solved that.  Try to keep an open
                    //   mind if AutoFit ends up turned off.

                    CurrentEditorSurface.DefaultProperties.RichTextProperties.AutoFit = false;

                    AdjustShapeForLabelViewRotation(shape);

                    FitTextToLabel(shape);
                }

                using (CurrentLabel.EditorSurfaceProperties.DeclareChangeBlock())
                {
                    // Done inside a change block so the property updates are grouped into one
                    // change.
                    FinishMouseUp(ShapePreview, shape, CurrentLabel);
                }

                // Assumes one of the factories returned a shape; if it is null this throws.
                shape.OpenForEditing();

                CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent,
                    CurrentLabel, Rect.Empty, false));

                AllowCurrentLabelToChange = true;

                Label.CurrentTool = ToolFactory.GetTool(PointerTool.ToolGuid);
                CurrentEditorSurfaceView.Cursor = Label.CurrentTool.GetToolCursor(e);

                //To set default values
                ((RichTextShape)shape).AutoFit = CurrentEditorSurface.DefaultProperties.RichTextProperties.AutoFit ?? true;
                CurrentEditorSurface.SelectionProperties.RichTextProperties.AutoFit = CurrentEditorSurface.DefaultProperties.RichTextProperties.AutoFit ?? true;
            }
        }
    }
}
