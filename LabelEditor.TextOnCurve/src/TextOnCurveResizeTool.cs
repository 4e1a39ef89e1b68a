using System;
using System.Windows;
using System.Windows.Input;
using PrintEngine.LabelEditor;
using PrintEngine.UDF;

namespace LabelEditor.TextOnCurve
{
    /// <summary>
    /// Drags one arc point of a text-on-curve object (through its TextOnCurveHandle) and commits
    /// the new points with an undo item.
    /// </summary>
    public class TextOnCurveResizeTool : ResizeTool
    {
        public static new readonly Guid ToolGuid = new Guid("5C0B8E84-6F2D-4A61-9E37-0D7A4B1C2E19");

        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            // if shape preview is null then nothing needs to be done
            if (ShapePreview == null)
                return;

            var shape = (TextOnCurveShape)CurrentDrawObject;

            using (ToolBase.CurrentEditorSurface.DeclareChangeBlock())
            {
                var entity = (PolyPolyLineEntity)shape.LabelEntity;
                // The old state must be captured before ResizeShape takes the preview's points.
                var oldState = new TextOnCurveSizeState(entity);

                // Takes the three points from the preview and rebuilds the text along them; the
                // rebuild sets the position and size.
                shape.ResizeShape(1, 1, ShapePreview.Bounds.TopLeft, ShapePreview);
                shape.MoveAndDrawHandles();

                ToolBase.SetDrawObjectOpacity(shape, 1.0);
                ToolBase.CurrentEditorSurface.UpdateAllDatboundEntitiesFromShape(shape);
                ToolBase.CurrentEditorSurface.UpdateAllRelatedShapes(shape);

                // remove shape preview from label
                ToolBase.CurrentLabel.RemoveVisualFromLabel(ShapePreview as UIElement);
                ShapePreview = null;

                ToolBase.CurrentEditorSurface.PushUndoItem(new TextOnCurveSizeChangedHistoryItem(entity, oldState, new TextOnCurveSizeState(entity)));
            }

            ToolBase.CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent, ToolBase.CurrentLabel, Rect.Empty, false));

            // Back to the pointer tool.
            Label.CurrentTool = ToolFactory.GetTool(PointerTool.ToolGuid);
            ToolBase.CurrentEditorSurfaceView.Cursor = Label.CurrentTool.GetToolCursor(e);

            shape.OnMovingFinished();
        }
    }
}
