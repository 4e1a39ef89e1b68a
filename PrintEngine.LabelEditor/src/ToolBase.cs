using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Base of the editor tools. The label, surface and view the mouse works on are shared by all
    /// tools (one mouse, one current tool); the editor surface view and the labels set them.
    /// </summary>
    public abstract class ToolBase : ITool
    {
        private static bool s_gotMouseDown;

        /// <summary>
        /// The label the mouse is working on.
        /// </summary>
        public static Label CurrentLabel { get; set; }

        /// <summary>
        /// The editor surface of the current label.
        /// </summary>
        public static IEditorSurface CurrentEditorSurface
        {
            get { return CurrentLabel?.EditorSurfaceProperties; }
        }

        /// <summary>
        /// The view the mouse is over.
        /// </summary>
        public static EditorSurfaceView CurrentEditorSurfaceView { get; set; }

        /// <summary>
        /// Set when a rich text edit box closes; the next mouse up raises the end of editing.
        /// </summary>
        public static bool RichTextEditClosing { get; set; }

        /// <summary>
        /// The colour the eyedropper tools start with and pick into.
        /// </summary>
        public static Color CurrentDrawColor { get; set; }

        public static bool IsShiftButtonPressed
        {
            get { return (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift; }
        }

        public static bool IsControlButtonPressed
        {
            get { return (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control; }
        }

        /// <summary>
        /// Hides or shows a shape; a selection group passes the opacity on to the shapes it holds.
        /// </summary>
        public static void SetDrawObjectOpacity(IShape shape, double opacity)
        {
            var element = shape as UIElement;
            if (element != null)
            {
                element.Opacity = opacity;
            }

            var group = shape as SelectionShape;
            if (group != null)
            {
                foreach (var child in group.Shapes)
                {
                    SetDrawObjectOpacity(child, opacity);
                }
            }
        }

        public Point AnchorPoint { get; set; }

        public ShapeBase CurrentDrawObject { get; set; }

        public virtual bool AllowCurrentLabelToChange { get; set; } = true;

        public bool GotMouseDown
        {
            get { return s_gotMouseDown; }
        }

        public virtual Cursor GetToolCursor()
        {
            return Cursors.Arrow;
        }

        public virtual Cursor GetToolCursor(MouseEventArgs e)
        {
            return GetToolCursor();
        }

        public virtual void OnMouseDown(MouseButtonEventArgs e)
        {
            s_gotMouseDown = true;
        }

        public virtual void OnMouseMove(MouseEventArgs e)
        {
        }

        public virtual void OnMouseUp(MouseButtonEventArgs e)
        {
            s_gotMouseDown = false;
        }

        public virtual void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
        }

        public virtual bool IsDrawTool()
        {
            return false;
        }

        public virtual IShape CreateShapeFromRect(Label label, Rect bounds)
        {
            return null;
        }

        public virtual IShape CreateShapeFromPoints(Label label, IList<Point> points)
        {
            return null;
        }

        /// <summary>
        /// A drawn shape is kept only when there is a label to put it on.
        /// </summary>
        protected virtual bool IsShapeValid()
        {
            return CurrentLabel != null;
        }

        /// <summary>
        /// Replaces the preview by the new shape on the label and selects it; the label's
        /// ShapeCreated event records the creation for undo.
        /// </summary>
        protected static void FinishMouseUp(IShapePreview shapePreview, IShape shape, Label label)
        {
            label.FinishShapePreview(shapePreview, shape);
        }
    }
}
