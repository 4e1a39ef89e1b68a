/*
 * Connects the bitmap renderer interface to the general renderer registered for the entity's type
 * id. It always draws in normal mode with the given override and does not use isSingleEntity.
 */
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.Renderers;
using PrintEngine.UDF;

namespace ExportUDF
{
    public class CommonBitmapEntityRenderer : IBitmapRenderer
    {
        #region Implementation of IRenderer

        public void Render(SyranexDrawingContext drawingContext, EntityBase labelObject, RenderOverride renderOverride, bool isSingleEntity)
        {
            var renderer = RendererFactory.GetRenderer(labelObject.TypeId);
            renderer.Render(drawingContext, labelObject, DrawMode.Normal, renderOverride);
        }

        #endregion
    }
}
