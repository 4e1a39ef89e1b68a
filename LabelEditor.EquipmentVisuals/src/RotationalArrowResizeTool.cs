/*
 * Completes a drag-resize of a rotational arrow when the mouse is released. The base resize tool's
 * mouse-up runs first, and if no preview shape is left, nothing more happens. Otherwise, inside
 * one change block, the preview's size is applied to the drawn object and the arrow's start
 * degree, end degree and rotation are captured before and after. The two captures become one undo
 * item. The ruler track line is then cleared, the pointer tool becomes current, and the drawn
 * object is told that moving has finished.
 */
using LabelEditor.EquipmentVisuals;
using PrintEngine.LabelEditor;
using System;
using System.Windows;
using System.Windows.Input;

namespace LabelEditor.EquipmentVisuals
{
    public class RotationalArrowResizeTool : ResizeTool
    {
        /// <summary>
        /// Hides the base class's static ToolGuid, so code reading it through
        /// RotationalArrowResizeTool gets this value rather than the base one.
        /// </summary>
        public new static Guid ToolGuid = new Guid("F32FBBBD-D7D7-4FFF-8EB8-161B3FA8BA77");

        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            if (ShapePreview == null)
            {
                return;
            }

            using (CurrentEditorSurface.DeclareChangeBlock())
            {
                // The old snapshot must be taken before ResizeShape runs; otherwise it would
                // already hold the resized degrees and undo would restore nothing.
                var oldValueHistory = new RotationalArrowSizeChangedStateHistoryItem(CurrentDrawObject.LabelEntity as PrintEngine.UDF.GroupEntity);
                // Update our shape dimensions before we remove the preview so that the 
                // updated bounds are taken into account for the selection handles
                double resizeX = ShapePreview.Width / CurrentDrawObject.BoundsInDots.Width;
                // Each factor is the preview size over the current size; for example, a preview
                // 300 wide over bounds 200 wide gives resizeX 1.5.
                double resizeY = ShapePreview.Height / CurrentDrawObject.BoundsInDots.Height;
                CurrentDrawObject.ResizeShape(resizeX, resizeY, ShapePreview.Bounds.TopLeft, ShapePreview);
                CurrentDrawObject.MoveAndDrawHandles();

                SetDrawObjectOpacity(CurrentDrawObject, 1);

                // Update databinding and other info
                CurrentEditorSurface.UpdateAllDatboundEntitiesFromShape(CurrentDrawObject);
                CurrentEditorSurface.UpdateAllRelatedShapes(CurrentDrawObject);
                CurrentLabel.RemoveVisualFromLabel(ShapePreview as UIElement);
                ShapePreview = null;
                // This snapshot is taken only after the resize and the related-shape updates, so
                // redo restores the final state.
                var newValueHistory = new RotationalArrowSizeChangedStateHistoryItem(CurrentDrawObject.LabelEntity as PrintEngine.UDF.GroupEntity);
                ToolBase.CurrentEditorSurface.PushUndoItem(new RotationalArrowSizeChangedHistoryItem(CurrentDrawObject.LabelEntity as PrintEngine.UDF.GroupEntity, oldValueHistory, newValueHistory));
            }
            
            // Passing an empty rect clears the ruler track line that was shown while dragging.
            CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent, CurrentLabel, Rect.Empty, false));

            // After resise the objects we activate the pointer tool
            Label.CurrentTool = ToolFactory.GetTool(PointerTool.ToolGuid);
            // The cursor is taken from the newly current pointer tool, not from this one.
            CurrentEditorSurfaceView.Cursor = Label.CurrentTool.GetToolCursor(e);

            // Fire resize finished event
            CurrentDrawObject.OnMovingFinished();
        }
    }
}
