/*
 * Draws a half-transparent preview of a circle gauge at the preview's position, and on resize
 * scales both axes by a single factor.
 */
namespace LabelEditor.EquipmentVisuals
{
    using PrintEngine.LabelEditor;
    using PrintEngine.Renderers;
    using PrintEngine.Common.Framework.Extensions;
    using PrintEngine.Common.Framework.Renderers;
    using System.Windows;
    using PrintEngine.UDF;

    public class NewCircleGaugeShapePreview : ShapePreviewBase
    {
        public NewCircleGaugeShapePreview()
        {
            BorderThickness = 1;
        }

        public override void Draw(SyranexDrawingContext drawingContext)
        {
            if (base.LabelEntity == null)
            {
                base.Draw(drawingContext);
                return;
            }

            // Position is converted from dots to inches before the build, so the rebuilt gauge
            // sits where the preview is.
            base.LabelEntity.Position = Position.DotsToInches();

            new NewCircleGaugeBuilder(new NewCircleGaugePropertyAdapter(LabelEntity as GroupEntity)).BuildEntity();

            drawingContext.PushOpacity(0.5);
            var renderer = RendererFactory.GetRenderer(base.LabelEntity.TypeId);
            var renderOverride = new RenderOverride();
            renderer.Render(drawingContext, base.LabelEntity, default(DrawMode), renderOverride);
            // Pop removes the opacity pushed above, so later drawing is not dimmed.
            drawingContext.Pop();
        }

        public override void Resize(double resizeX, double resizeY, Point anchorPoint)
        {
            // An axis with a factor of exactly 1 takes the other axis's factor: (1, 1.5) becomes
            // (1.5, 1.5) and (2, 1) becomes (2, 2). When both axes change, X wins, so (2, 1.5)
            // becomes (2, 2).
            if (resizeX == 1)
            {
                base.Resize(resizeY, resizeY, anchorPoint);
                return;
            }

            if (resizeY == 1)
            {
                base.Resize(resizeX, resizeX, anchorPoint);
                return;
            }

            base.Resize(resizeX, resizeX, anchorPoint);
        }
    }
}
