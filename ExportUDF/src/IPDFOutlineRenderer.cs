using PdfSharp.Drawing;
using PrintEngine.UDF;

namespace ExportUDF
{
    /// <summary>
    /// Defines the contract to render an entity using the PDF Outline renderer.
    /// </summary>
    public interface IPDFOutlineRenderer
    {
        /// <summary>
        /// Renders an entity.
        /// </summary>
        /// <param name="context">The context to render the entity on.</param>
        /// <param name="labelObject">The entity to render.</param>
        void Render(XGraphics context, EntityBase labelObject);
    }
}
