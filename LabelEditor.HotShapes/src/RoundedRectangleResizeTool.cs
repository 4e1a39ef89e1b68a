using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using PrintEngine.LabelEditor;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.UDF;

namespace LabelEditor.HotShapes
{
    public class RoundedRectangleResizeTool : ResizeTool
    {
        public static new Guid ToolGuid = new Guid("672162A3-0442-491C-871C-7CBF71743039");

        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            // if shape preview is null then nothing needs to be done
            if (ShapePreview == null)
                return;

            // The change block groups the resize and move into one editor change.
            using (ToolBase.CurrentEditorSurface.DeclareChangeBlock())
            {
                // Record the state before the resize
                var oldEntity = (PolyPolyLineEntity)CurrentDrawObject.LabelEntity;
                // The old state must be captured before ResizeShape changes the entity.
                var oldState = new RoundedRectangleState(oldEntity);
                
                // Update the internal width/height parameters of the shape based on our in-progress transform, and redraw the shape
                var resizeX = ShapePreview.Width / CurrentDrawObject.BoundsInDots.Width;
                var resizeY = ShapePreview.Height / CurrentDrawObject.BoundsInDots.Height;

                CurrentDrawObject.ResizeShape(resizeX, resizeY, ShapePreview.Bounds.TopLeft, ShapePreview);

                // and move to our final position
                CurrentDrawObject.MoveShape(ShapePreview.Bounds.TopLeft, false);
                CurrentDrawObject.MoveAndDrawHandles();

                ToolBase.SetDrawObjectOpacity(CurrentDrawObject, 1.0);
                ToolBase.CurrentEditorSurface.UpdateAllDatboundEntitiesFromShape(CurrentDrawObject);
                ToolBase.CurrentEditorSurface.UpdateAllRelatedShapes(CurrentDrawObject);


                // remove shape preview from label
                ToolBase.CurrentLabel.RemoveVisualFromLabel(ShapePreview as UIElement);
                ShapePreview = null;

                // Record the state after the resizer
                var newState = new RoundedRectangleState(oldEntity);

                ToolBase.CurrentEditorSurface.PushUndoItem(new RoundedRectangleSizeChangedHistoryItem(oldEntity, oldState, newState));
            }

            ToolBase.CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent, ToolBase.CurrentLabel, Rect.Empty, false));

            // Set the tool to a PointerTool.
            Label.CurrentTool = ToolFactory.GetTool(PointerTool.ToolGuid);
            ToolBase.CurrentEditorSurfaceView.Cursor = Label.CurrentTool.GetToolCursor(e);

            // notify the shape that ite finsihed moving
            CurrentDrawObject.OnMovingFinished();
        }
    }
}
