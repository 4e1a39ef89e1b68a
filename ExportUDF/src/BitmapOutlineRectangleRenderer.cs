/*
 * Draws an entity's outline as a rectangle with a white fill and a black border. The rectangle
 * uses the entity's position and size, converted from inches to dots. When the entity has a
 * rotation, the rectangle is rotated about its own center.
 */
using System.Windows;
using System.Windows.Media;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;

namespace ExportUDF
{
    public class BitmapOutlineRectangleRenderer : IBitmapOutlineRenderer
    {
        #region Public Methods

        public void Render(SyranexDrawingContext drawingContext, EntityBase labelObject)
        {
            // Entities that cannot be shown on screen draw nothing and push no transform.
            if (!labelObject.CanShowOnScreen)
            {
                return;
            }

            Rect rect = new Rect(
                labelObject.Position,
                new Size(labelObject.Width, labelObject.Height))
                .InchesToDots();

            if (labelObject.Rotation != 0)
            {
                Point center = rect.GetCenter();
                drawingContext.PushTransform(
                    new RotateTransform(
                        labelObject.Rotation,
                        center.X,
                        center.Y
                    )
                );
            }

            drawingContext.DrawRectangle(
                Brushes.White,
                new System.Windows.Media.Pen(
                    Brushes.Black,
                    OutlineConstants.OutlineBorderWidth.InchesToDots()),
                rect);

            // Uses the same check as the push, so each pushed rotation is popped exactly once.
            if (labelObject.Rotation != 0)
            {
                drawingContext.Pop();
            }
        }

        #endregion
    }
}
