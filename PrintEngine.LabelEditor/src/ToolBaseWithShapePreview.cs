/*
 * Holds one shape preview for a drawing tool; setting a different preview, or null, first detaches
 * the old preview's visual from its Label.
 */
using System.Windows;
using System.Windows.Media;
namespace PrintEngine.LabelEditor
{
    public abstract class ToolBaseWithShapePreview : ToolBase
    {
        private IShapePreview shapePreview;

        protected IShapePreview ShapePreview
        {
            get { return shapePreview; }
            set
            {
                // Reassigning the same instance skips the clear, so its visual stays attached.
                if (shapePreview != value)
                {
                    ClearShapePreview();
                }

                shapePreview = value;
            }
        }

        private void ClearShapePreview()
        {
            var element = shapePreview as UIElement;

            if (element != null)
            {
                Label label;
                var parent = VisualTreeHelper.GetParent(element);

                // Only a preview whose direct visual parent is a Label gets detached.
                if ((label = parent as Label) != null)
                {
                    label.RemoveVisualFromLabel(element);
                }
            }

            shapePreview = null;
        }
    }
}
