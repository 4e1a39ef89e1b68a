using System.Windows;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.UDF;

namespace PrintEngine.Renderers
{
    /// <summary>
    /// Draws and measures the entities of one type. Sizes and bounds are in drawing units, 96 per
    /// inch, at the entity's position on the label.
    /// </summary>
    public interface IRenderer
    {
        void Render(SyranexDrawingContext drawingContext, EntityBase labelObject, DrawMode drawMode);

        void Render(SyranexDrawingContext drawingContext, EntityBase labelObject, DrawMode drawMode = DrawMode.Normal, IRenderOverrides overrides = null);

        Size Measure(EntityBase labelObject);

        Size Measure(EntityBase labelObject, object variableData);

        /// <summary>
        /// The bounds of the entity, with its rotation.
        /// </summary>
        Rect CalculateBounds(EntityBase labelObject);

        /// <summary>
        /// The bounds of the entity; the flag says whether its rotation is applied.
        /// </summary>
        Rect CalculateBounds(EntityBase labelObject, bool noPadding);

        Rect CalculateBounds(EntityBase labelObject, object variableData, bool includeRotation);

        bool IsDataValid(EntityBase labelObject);

        bool IsDataValid(EntityBase labelObject, object variableData);
    }
}

namespace PrintEngine.Renderers
{
    public static class RendererExtensions
    {
        /// <summary>
        /// Draws the entity with the overrides (callers name them renderOverride).
        /// </summary>
        public static void Render(this IRenderer renderer, SyranexDrawingContext drawingContext, EntityBase labelObject, IRenderOverrides renderOverride, DrawMode drawMode = DrawMode.Normal)
        {
            renderer.Render(drawingContext, labelObject, drawMode, renderOverride);
        }
    }
}
