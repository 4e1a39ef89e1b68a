using System;
using System.Windows;
using PrintEngine.LabelEditor;

namespace LabelEditor.TextOnCurve
{
    /// <summary>
    /// Handle on one of the three arc points; dragging it moves that point of the preview.
    /// </summary>
    public class TextOnCurveHandle : HandleBase
    {
        public TextOnCurveHandle(UIElement adornedElement, Guid resizeTool) : base(adornedElement, resizeTool) { }

        /// <summary>
        /// Which of the three arc points this handle moves.
        /// </summary>
        public ArcHandleType Type { get; set; }

        public override void HandleThePreview(Point point, IShapePreview shapePreview, bool constrainObjectsOnLabel, Size orientedLabelSize)
        {
            shapePreview.UpdatePosition(Type, point);
            Location = point;
        }
    }
}
