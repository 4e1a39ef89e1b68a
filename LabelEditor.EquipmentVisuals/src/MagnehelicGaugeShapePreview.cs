/*
 * Previews the magnehelic gauge. When a label entity is present, Draw moves it to the preview
 * position in inches, rebuilds it with a fresh builder and renders it WYSIWYG at full opacity;
 * otherwise the base preview draws.
 */
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.LabelEditor;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using System.Windows;


namespace LabelEditor.EquipmentVisuals
{
    public class MagnehelicGaugeShapePreview : ShapePreviewBase
    {
        public override void Draw(SyranexDrawingContext drawingContext)
        {
            if (LabelEntity == null)
            {
                base.Draw(drawingContext);
            }
            else
            {
                var ha = new MagnehelicGaugePropertyAdapter(LabelEntity as GroupEntity);
                LabelEntity.Position = Position.DotsToInches();
                var builder = new MagnehelicGaugeBuilder(ha);
                builder.Build();
                IRenderer renderer = RendererFactory.GetRenderer(LabelEntity.TypeId);
                RenderOverride renderOverride = new RenderOverride();
                renderer.Render(drawingContext, LabelEntity, DrawMode.Wysiwyg, renderOverride);

            }
        }
    }
}
