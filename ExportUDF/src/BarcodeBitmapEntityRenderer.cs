using System.Windows;
using System.Windows.Media;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.Renderers;
using PrintEngine.UDF;

namespace ExportUDF
{
    /// <summary>
    /// Delegates drawing to the shared renderer for the entity's type.
    /// </summary>
    public class BarcodeBitmapEntityRenderer : IBitmapRenderer
    {
        #region Public Methods

        /// <summary>
        /// Renders the provided barcode entity to the drawing context.
        /// </summary>
        /// <param name="drawingContext">The drawing context to render to.</param>
        /// <param name="labelObject">The entity to render via the drawing context.</param>
        /// <param name="renderOverride">The render overrides for rendering the text.</param>
        /// <param name="isSingleEntity">True to indicate that we are rendering a single entity.</param>
        public void Render(SyranexDrawingContext drawingContext, EntityBase labelObject, RenderOverride renderOverride, bool isSingleEntity)
        {
            IRenderer renderer = RendererFactory.GetRenderer(labelObject.TypeId);

            // For a single entity, the drawing is shifted so that its bounds' top-left corner
            // lands at the bitmap origin; a bounds left of 2 and top of 3 moves everything by (-2,
            // -3).
            if (isSingleEntity)
            {
                Rect labelBounds = renderer.CalculateBounds(labelObject);
                drawingContext.PushTransform(new TranslateTransform(-labelBounds.Left, -labelBounds.Top));
            }

            renderer.Render(drawingContext, labelObject, DrawMode.Normal, renderOverride);

            // Pops the translation pushed above, so that the transform stack is restored.
            if (isSingleEntity)
            {
                drawingContext.Pop();
            }
        }

        #endregion
    }
}
