using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Text tool for a single click: the release makes a text at the pressed point, puts it on the
    /// label and opens it for typing, then gives the pointer tool back. Its id is the rich text
    /// entity type id, so the factories make a RichTextEntity and a RichTextShape for it.
    /// </summary>
    public class FreeFormRichTextTool : ToolBase
    {
        public static readonly Guid ToolGuid = new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66");

        private bool m_pressed;

        public override Cursor GetToolCursor()
        {
            return Cursors.IBeam;
        }

        public override bool IsDrawTool()
        {
            return true;
        }

        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            m_pressed = false;
            if (CurrentLabel == null)
                return;

            Point point = CurrentLabel.SnapPointToGrid(e.GetPosition(CurrentLabel));
            if (CurrentLabel.ConstrainObjectsOnLabel && !CurrentLabel.ZoneContains(point))
                return;

            CurrentEditorSurface.CloseOpenShapes();
            CurrentEditorSurface.DeselectAllShapes();
            AnchorPoint = point;
            AllowCurrentLabelToChange = false;
            m_pressed = true;
        }

        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (!m_pressed || CurrentLabel == null)
                return;

            m_pressed = false;
            AllowCurrentLabelToChange = true;

            IShape shape = CreateShapeFromPoints(CurrentLabel, new List<Point> { AnchorPoint.DotsToInches() });
            if (shape != null)
            {
                // A tool may place the shape itself (a data-bound field comes from its data
                // scheme); then it is only selected.
                var element = shape as UIElement;
                if (element != null && VisualTreeHelper.GetParent(element) == null)
                {
                    using (CurrentLabel.EditorSurfaceProperties.DeclareChangeBlock())
                    {
                        FinishMouseUp(null, shape, CurrentLabel);
                    }
                    shape.OpenForEditing();
                }
                else if (!shape.IsSelected)
                {
                    CurrentLabel.SelectTheShape(shape);
                }
            }

            Label.CurrentTool = ToolFactory.GetTool(PointerTool.ToolGuid);
            if (CurrentEditorSurfaceView != null)
            {
                CurrentEditorSurfaceView.Cursor = Label.CurrentTool.GetToolCursor(e);
            }
        }

        /// <summary>
        /// Bounds in inches; the text starts at their top left corner.
        /// </summary>
        public override IShape CreateShapeFromRect(Label label, Rect bounds)
        {
            return CreateShapeFromPoint(label, bounds.TopLeft, string.Empty);
        }

        /// <summary>
        /// points[0], in inches, is where the text starts.
        /// </summary>
        public override IShape CreateShapeFromPoints(Label label, IList<Point> points)
        {
            if (points.Count < 1)
            {
                throw new ArgumentException("Argument 'points' must contain at least 1 Point objects", nameof(points));
            }

            return CreateShapeFromPoint(label, points[0], string.Empty);
        }

        /// <summary>
        /// A text shape at the location (inches) holding the text, with the editor's default
        /// properties; it is not put on the label.
        /// </summary>
        public IShape CreateShapeFromPoint(Label label, Point location, string text)
        {
            var entity = MakeCoreEntities.CreateRichText(label.Region, location, text);
            label.EditorSurfaceProperties.DefaultProperties.Apply(entity);
            return ShapeFactory.GetShape(entity.ShapeTypeId, entity, label.LabelNumber);
        }
    }
}
