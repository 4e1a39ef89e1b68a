/*
 * Lets the user drag one vertex of a shape through a handle. Mouse down copies the current draw
 * object into a polyline preview, hides the original with opacity 0, and removes its handles.
 * Mouse move snaps the point and lets Handle reshape the preview. Mouse up, inside a change block,
 * takes one of two paths. Line objects take the preview's polylines in place, with a resize event
 * and an undo item. Other objects are replaced by a new polyline entity, copied across their label
 * range when it spans more than one label. Afterwards opacity and handles are restored and the
 * pointer tool takes over.
 */
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using PrintEngine.UDF.Logic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace PrintEngine.LabelEditor
{
    public class MoveVertexTool : ToolBaseWithShapePreview, IResizeTool
    {
        public static readonly Guid ToolGuid = new Guid("E1C537BC-553B-488C-8D1E-1D315E39FACE");

        /// <summary>
        /// Supplies the vertex-dragging logic used on every move with the left button held, so it
        /// must be set before dragging.
        /// </summary>
        public HandleBase Handle { get; set; }

        /// <summary>
        /// The current label cannot change while this tool is active.
        /// </summary>
        public override bool AllowCurrentLabelToChange => false;

        public MoveVertexTool() : base() { }

        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            Point p = e.GetPosition(CurrentLabel);

            // The preview always comes from the polyline tool, whatever the object's kind, which
            // is what lets non-line shapes be turned into polylines on mouse up.
            ShapePreview = ShapePreviewFactory.GetShape(PolyPolyLineTool.ToolGuid);

            if (ShapePreview != null)
            {
                ShapePreview.CloneLabelEntity(CurrentDrawObject);
                ShapePreview.Rotation = CurrentDrawObject.Rotation;
                ShapePreview.SetInitialState(CurrentDrawObject.BoundsInDots.TopLeft, CurrentDrawObject.BoundsInDots.Width, CurrentDrawObject.BoundsInDots.Height);
                // Hides the original while the preview stands in for it; mouse up sets the opacity
                // back to 1.
                SetDrawObjectOpacity(CurrentDrawObject, 0);
                CurrentLabel.AddPreviewShape(ShapePreview);

                CurrentDrawObject.DeleteHandles();
            }
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            Point p = e.GetPosition(CurrentLabel);

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (ShapePreview != null)
                {
                    // Called on every move event while dragging; OnMovingFinished closes this
                    // state in ModifyCurrentDrawObject.
                    CurrentDrawObject.OnMovingStarted();

                    p = CurrentLabel.SnapPointToGrid(p);

                    // The point is kept on the label only for an unrotated preview, and regardless
                    // of ConstrainObjectsOnLabel.
                    if (ShapePreview.Rotation == 0)
                        p = CurrentLabel.ConstrainPointToLabel(p);

                    if (CurrentEditorSurface.SnapToObjects)
                        CurrentLabel.snapObjectToOtherObjects(ShapePreview, p);

                    var availableSize = new Size(CurrentLabel.ActualWidth, CurrentLabel.ActualHeight);
                    // The label's actual size is passed as the space available for the reshaped
                    // preview.
                    Handle.HandleThePreview(p, ShapePreview, false, availableSize);

                    ShapePreview.Draw();

                    CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent, CurrentLabel, ShapePreview.RotatedBounds, true));
                }
            }
        }

        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            if (ShapePreview == null)
                return;

            // Removes the alignment guides that object snapping drew during the drag.
            if (CurrentEditorSurface.SnapToObjects)
            {
                CurrentLabel.ClearAlignment(ShapePreview);
                CurrentLabel.RemoveOldALignmentLines();
            }

            using (CurrentEditorSurface.DeclareChangeBlock())
            {
                // Geometry is committed only for a polyline preview; any other preview just
                // restores the original.
                if (ShapePreview is PolyPolyLineShapePreview)
                {
                    // Existing line objects, meaning polyline or mono line tool objects or any
                    // PolyPolyLineEntity, are edited in place.
                    if (CurrentDrawObject.ConfigTypeId == PolyPolyLineTool.ToolGuid
                        || CurrentDrawObject.ConfigTypeId == MonoLineTool.ToolGuid
                        || CurrentDrawObject.LabelEntity is PolyPolyLineEntity)
                    {
                        ModifyCurrentDrawObject();
                    }
                    else
                    {
                        // The label range is read from the original entity before the replacement
                        // changes CurrentDrawObject. When it covers more than one label, the new
                        // object is copied to all of them.
                        var labelRange = ((EditorSurface)CurrentEditorSurface).Regions.First().LabelContents.GetLabelRange(CurrentDrawObject.LabelEntity);

                        ReplaceCurrentDrawObjectWithPolyline();

                        if (labelRange.Labels.Count() > 1)
                            ((EditorSurface)CurrentEditorSurface).CopyObjects(labelRange.Labels.ToList(), false);
                    }
                }

                CurrentDrawObject.MoveAndDrawHandles();
                SetDrawObjectOpacity(CurrentDrawObject, 1);

                CurrentEditorSurface.UpdateAllRelatedShapes(CurrentDrawObject);
                CurrentLabel.RemoveVisualFromLabel(ShapePreview as UIElement);
                ShapePreview = null;
            }

            CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent, CurrentLabel, CurrentDrawObject.BoundsInDots, false));
            Label.CurrentTool = ToolFactory.GetTool(PointerTool.ToolGuid);

            CurrentEditorSurfaceView.Cursor = Label.CurrentTool.GetToolCursor(e);

            // Handles are refreshed by shape type: a polyline gets open handles, while a mono line
            // has its handles moved and drawn again.
            var lineShape = CurrentDrawObject as PolyPolyLineShape;
            if (lineShape != null)
                lineShape.CreateOpenHandles();

            var monoShape = CurrentDrawObject as MonoLineShape;
            if (monoShape != null)
                monoShape.MoveAndDrawHandles();
        }

        /// <summary>
        /// Builds a new polyline entity from the preview, then copies the preview entity's
        /// polylines, position, fill, thickness, colours and cut/print flags onto it. The current
        /// selection is then deleted, and the new shape is announced, added, selected and opened
        /// for editing as CurrentDrawObject.
        /// </summary>
        private void ReplaceCurrentDrawObjectWithPolyline()
        {
            var polyEntity = ((PolyPolyLineShapePreview)ShapePreview).CreatePolyPolyEntityFromPoints();

            var previousPolyEntity = ((PolyPolyLineShapePreview)ShapePreview).LabelEntity as PolyPolyLineEntity;
            // The position is copied out before the polylines are replaced, and written back
            // afterwards.
            var prevPosition = new Point(previousPolyEntity.Position.X, previousPolyEntity.Position.Y);

            polyEntity.PolyLines.Clear();
            foreach (var polyLine in previousPolyEntity.PolyLines)
                polyEntity.AddPolyLine(polyLine);

            polyEntity.Position = new Point(prevPosition.X, prevPosition.Y);

            polyEntity.IsClosed = previousPolyEntity.IsClosed;
            polyEntity.IsFilled = previousPolyEntity.IsFilled;
            polyEntity.LineThickness = previousPolyEntity.LineThickness;
            polyEntity.FillRule = previousPolyEntity.FillRule;
            polyEntity.ForeColor = previousPolyEntity.ForeColor;
            polyEntity.BackColor = previousPolyEntity.BackColor;
            polyEntity.IsLineRounded = previousPolyEntity.IsLineRounded;
            polyEntity.CanCut = previousPolyEntity.CanCut;
            polyEntity.CanPrint = previousPolyEntity.CanPrint;

            ((EditorSurface)CurrentEditorSurface).DeleteSelectedObjects(true, false);

            var shape = ShapeFactory.GetShape(PolyPolyLineTool.ToolGuid, polyEntity, CurrentLabel.LabelNumber);

            CurrentLabel.RaiseShapeCreatedEvent(shape);
            CurrentDrawObject = (ShapeBase)shape;

            CurrentLabel.AddShapeToLabel(CurrentDrawObject);
            CurrentLabel.SelectTheShape(CurrentDrawObject);

            CurrentDrawObject.OpenForEditing();
        }

        /// <summary>
        /// Replaces the entity's polylines with the preview's points and moves it to the preview's
        /// position. Before-and-after values are reported in a resize event and recorded in a
        /// ModifiedByVertexHistoryItem. Returns without change when the object's entity is not a
        /// PolyPolyLineEntity.
        /// </summary>
        private void ModifyCurrentDrawObject()
        {
            var polyEntity = CurrentDrawObject.LabelEntity as PolyPolyLineEntity;

            if (polyEntity == null)
                return;

            using (CurrentEditorSurface.DeclareChangeBlock())
            {
                var currentMonoLine = CurrentDrawObject as MonoLineShape;

                var previousEntitySize = new Size(polyEntity.Width, polyEntity.Height);
                var previousEntityPosition = polyEntity.Position;
                // Only mono line shapes report real endpoints; other shapes send (0, 0) for both,
                // and the property value is 0 before and after.
                var previousPoint1 = currentMonoLine?.Point1 ?? new Point(0, 0);
                var previousPoint2 = currentMonoLine?.Point2 ?? new Point(0, 0);
                var previousPropertyValue = 0.0;

                var polyPreview = (ShapePreview as PolyPolyLineShapePreview).LabelEntity as PolyPolyLineEntity;

                var newPosition = new Point(polyPreview.Position.X, polyPreview.Position.Y);

                // Keeps a clone of the old polylines so the undo item can restore the geometry
                // from before the edit.
                var previousPolyPolyLines = (List<PolyLine>)polyEntity.PolyLines.Clone();

                polyEntity.PolyLines.Clear();
                foreach (var polyLine in polyPreview.PolyLines)
                {
                    polyEntity.AddPolyLineByPoints(polyLine.Points);
                }

                polyEntity.Position = newPosition;

                // The endpoints are read again after the update, so the event receives both old
                // and new values.
                var point1 = currentMonoLine?.Point1 ?? new Point(0, 0);
                var point2 = currentMonoLine?.Point2 ?? new Point(0, 0);
                var propertyValue = 0.0;

                CurrentLabel.RaiseSelectionResizedEvent(new System.Collections.Generic.List<ResizedEntity>()
                {
                    new ResizedEntity(polyEntity, previousEntitySize, new Size(polyEntity.Width, polyEntity.Height), previousEntityPosition, polyEntity.Position,
                    previousPoint1, point1, previousPoint2, point2, previousPropertyValue, propertyValue)
                });

                // Takes a clone of the geometry after the edit as the undo item's "after" state,
                // alongside the old and new positions.
                var polyAfterMove = (List<PolyLine>)(CurrentDrawObject.LabelEntity as PolyPolyLineEntity).PolyLines.Clone();

                ModifiedByVertexHistoryItem vertexHistoryItem = new ModifiedByVertexHistoryItem(
                        CurrentDrawObject.LabelEntity, previousPolyPolyLines, polyAfterMove,
                        previousEntityPosition, (CurrentDrawObject.LabelEntity as PolyPolyLineEntity).Position);
                ((EditorSurface)CurrentEditorSurface).PushUndoItem(vertexHistoryItem);

                CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent, CurrentLabel, CurrentDrawObject.BoundsInDots, false));
                CurrentDrawObject.OnMovingFinished();
            }
        }
    }
}
