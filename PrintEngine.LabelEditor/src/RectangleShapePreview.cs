/*
 * Previews a rectangle entity at half opacity through its renderer, or falls back to the base
 * preview drawing when it has no entity.
 */
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Common.Framework.Renderers;
using System.Windows;
using PrintEngine.Renderers;

namespace PrintEngine.LabelEditor
{
    public class RectangleShapePreview : ShapePreviewBase
    {
        public RectangleShapePreview()
        {
            BorderThickness = 1;
        }

        public override void Draw(SyranexDrawingContext drawingContext)
        {
            // The preview's dot position is copied into the entity in inches first, so the render
            // follows the drag.
            if (this.LabelEntity != null)
            {
                LabelEntity.Position = this.Position.DotsToInches();

                drawingContext.PushOpacity(0.5);

                IRenderer renderer = RendererFactory.GetRenderer(this.LabelEntity.TypeId);
                RenderOverride overrides = new RenderOverride { DrawTransparentBackground = true };
                renderer.Render(drawingContext, this.LabelEntity, overrides: overrides);
                drawingContext.Pop();
            }
            else
            {
                base.Draw(drawingContext);
            }
        }
    }
}
