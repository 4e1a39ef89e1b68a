using PrintEngine.Common.Framework.Renderers;
using PrintEngine.UDF;

namespace ExportUDF
{
    /// <summary>
    /// Defines the contract to render an entity using the Bitmap Outline renderer.
    /// </summary>
    public interface IBitmapOutlineRenderer
    {
        /// <summary>
        /// Renders an entity.
        /// </summary>
        /// <param name="drawingContext">The context to render the entity on.</param>
        /// <param name="labelObject">The entity to render.</param>
        void Render(SyranexDrawingContext drawingContext, EntityBase labelObject);
    }
}
