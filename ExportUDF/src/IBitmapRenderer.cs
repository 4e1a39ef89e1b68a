using PrintEngine.Common.Framework.Renderers;
using PrintEngine.UDF;
using PrintEngine.Renderers;

namespace ExportUDF
{
    /// <summary>
    /// Defines the contract to render an entity using the Bitmap renderers.
    /// </summary>
    public interface IBitmapRenderer
    {
        /// <summary>
        /// Renders an entity.
        /// </summary>
        /// <param name="drawingContext">The context to render the entity on.</param>
        /// <param name="labelObject">The entity to render.</param>
        /// <param name="renderOverride">The render override. This is usually null unless previewing a whole design image (as in, into the preview window)</param>
        /// <param name="isSingleEntity">Whether this entity is the only thing on the page being printed</param>
        void Render(SyranexDrawingContext drawingContext, EntityBase labelObject, RenderOverride renderOverride, bool isSingleEntity);
    }
}
