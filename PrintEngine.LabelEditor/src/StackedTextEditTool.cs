using System;
using System.Windows;
using System.Windows.Input;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Mouse-down tool of stacked text (line mode) shapes and their lines: the pointer tool hands
    /// the press over to it, and it opens the line under the mouse for typing (an empty zone
    /// clicked for the first time opens its default line). The release gives the pointer tool
    /// back.
    /// </summary>
    public class StackedTextEditTool : ToolBase
    {
        public static readonly Guid ToolGuid = new Guid("E1499BB1-7D67-4AFF-BB12-4D365ED2AFC5");

        /// <summary>
        /// When set, template placeholder and pick-list lines stay open for editing like plain
        /// text lines.
        /// </summary>
        public static bool AllowTemplateObjectsToBeOpenedForEdit { get; set; }

        public override Cursor GetToolCursor()
        {
            return Cursors.IBeam;
        }

        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            var stackedTextShape = CurrentDrawObject as StackedTextShape ?? CurrentDrawObject?.ParentGroup as StackedTextShape;
            if (CurrentLabel == null || stackedTextShape == null || !stackedTextShape.CanOpenForEditing)
                return;

            if (stackedTextShape.NeedsToOpenDefaultLine())
            {
                stackedTextShape.OpenDefaultLineForEdit();
                return;
            }

            // The press is taken into the stacked shape's own space, relative to its bounds.
            Point position = CurrentLabel.TranslatePoint(e.GetPosition(CurrentLabel), stackedTextShape);
            Rect bounds = stackedTextShape.RotatedBoundsInDots;
            position.Offset(-bounds.X, -bounds.Y);
            stackedTextShape.OpenForEditing(position, true);
        }

        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            if (CurrentLabel != null && RichTextEditClosing)
            {
                CurrentLabel.RaiseEndCloseEditingEvent();
                RichTextEditClosing = false;
            }

            Label.CurrentTool = ToolFactory.GetTool(PointerTool.ToolGuid);
            if (CurrentEditorSurfaceView != null)
            {
                CurrentEditorSurfaceView.Cursor = Label.CurrentTool.GetToolCursor(e);
            }
        }
    }
}
