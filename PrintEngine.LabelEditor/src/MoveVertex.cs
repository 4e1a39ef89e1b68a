using System.Windows;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Handle on one vertex of a line or polyline; dragging it moves only that point of the
    /// preview (the pointer tool hands it to the MoveVertexTool).
    /// </summary>
    public class MoveVertex : HandleBase
    {
        public MoveVertex(UIElement adornedElement)
            : base(adornedElement)
        {
        }

        /// <summary>
        /// Index of the point this handle drags.
        /// </summary>
        public int VertexNumber { get; set; }

        public override void HandleThePreview(Point point, IShapePreview shapePreview, bool constrainObjectsOnLabel, Size orientedLabelSize)
        {
            shapePreview.UpdatePosition(VertexNumber, point);
            Location = point;
        }
    }
}
