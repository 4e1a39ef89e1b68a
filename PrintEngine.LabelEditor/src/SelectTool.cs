using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Rubber-band selection: the pointer tool hands over to this tool when a press lands on empty
    /// label space; dragging draws a box and the release selects the shapes lying inside it, then
    /// gives the pointer tool back. Its id also names the selection group shape (SelectionShape)
    /// and its preview in the editor configuration.
    /// </summary>
    public class SelectTool : ToolBase
    {
        public static readonly Guid ToolGuid = new Guid("BD71F5BB-23E2-4E92-9EBE-07A45547D024");

        private Rectangle m_box;

        /// <summary>
        /// True while a selection box is being dragged.
        /// </summary>
        public bool IsDrawingBox { get; private set; }

        public override bool AllowCurrentLabelToChange
        {
            get { return !GotMouseDown; }
        }

        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            IsDrawingBox = false;
            if (CurrentLabel == null)
                return;

            AnchorPoint = e.GetPosition(CurrentLabel);
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            if (CurrentLabel == null || e.LeftButton != MouseButtonState.Pressed || !GotMouseDown)
                return;

            var rect = new Rect(AnchorPoint, e.GetPosition(CurrentLabel));
            if (m_box == null)
            {
                // A press without movement stays a click: the box starts once the mouse moved.
                if (rect.Width + rect.Height < 2)
                    return;

                m_box = new Rectangle
                {
                    Stroke = Brushes.Gray,
                    StrokeThickness = 1,
                    StrokeDashArray = new DoubleCollection { 4, 2 },
                    IsHitTestVisible = false
                };
                Panel.SetZIndex(m_box, int.MaxValue);
                CurrentLabel.AddVisualToLabel(m_box);
                IsDrawingBox = true;
            }

            Canvas.SetLeft(m_box, rect.X);
            Canvas.SetTop(m_box, rect.Y);
            m_box.Width = rect.Width;
            m_box.Height = rect.Height;
        }

        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            if (CurrentLabel != null && m_box != null)
            {
                var rect = new Rect(AnchorPoint, e.GetPosition(CurrentLabel));
                CurrentLabel.RemoveVisualFromLabel(m_box);

                bool editingTemplate = CurrentLabel.EditorSurfaceProperties.IsEditingTemplate;
                foreach (var shape in CurrentLabel.GetShapes().ToList())
                {
                    if ((shape.CanSelect || editingTemplate) && !shape.IsSelected && rect.Contains(shape.RotatedBoundsInDots))
                    {
                        CurrentLabel.SelectTheShape(shape);
                    }
                }
            }

            m_box = null;
            IsDrawingBox = false;

            Label.CurrentTool = ToolFactory.GetTool(PointerTool.ToolGuid);
            if (CurrentEditorSurfaceView != null)
            {
                CurrentEditorSurfaceView.Cursor = Label.CurrentTool.GetToolCursor(e);
            }
        }

        public override Cursor GetToolCursor()
        {
            return Cursors.Arrow;
        }
    }
}
