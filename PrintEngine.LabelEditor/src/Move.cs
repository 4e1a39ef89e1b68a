/*
 * Handle that moves the preview: each update passes the handle's Tag and the pointer point to
 * UpdatePosition.
 */
using System.Windows;

namespace PrintEngine.LabelEditor
{
	public class Move : HandleBase
	{
		public Move(UIElement adornedElement) 
			: base(adornedElement)
		{
		}

		public override void HandleThePreview(Point point, IShapePreview shapePreview, bool constrainObjectsOnLabel, Size orientedLabelSize)
		{
            shapePreview.UpdatePosition(this.Tag, point);
		}
	}
}
