using PrintEngine.LabelEditor;

namespace LabelEditor.EquipmentVisuals
{
    /// <summary>
    /// Preview of a bar gauge (rectangle, striped gauge, gradient scale) while it is drawn or its
    /// in-range band is dragged.
    /// </summary>
    public abstract class BaseRectangleGaugeShapePreview : ShapePreviewBase
    {
        /// <summary>
        /// Rebuilds the preview after its in-range band was moved or resized. A preview that
        /// rebuilds the whole gauge on each Draw (the striped gauge) needs nothing more.
        /// </summary>
        public virtual void ResizeInRangeArea()
        {
        }
    }
}
