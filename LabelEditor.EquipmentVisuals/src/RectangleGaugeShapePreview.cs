/*
 * Previews a rectangle gauge while it is drawn or resized. Draw rebuilds the preview's entity at
 * the preview position with RectangleGaugeBuilder and renders it half transparent, falling back to
 * the base preview when there is no entity. Resize scales the entity in inches, but ignores any
 * size whose longer side would be shorter than the furthest end of the caution and in-range areas.
 */
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.Renderers;
using PrintEngine.LabelEditor;
using PrintEngine.UDF;
using System.Linq;
using System.Windows;

namespace LabelEditor.EquipmentVisuals
{
    public class RectangleGaugeShapePreview : BaseRectangleGaugeShapePreview
    {
        /// <summary>
        /// This is set by CloneLabelEntity over the cloned entity, so ResizeInRangeArea relies on a
        /// clone having happened first.
        /// </summary>
        private RectangleGaugePropertyAdapter _adapter;
        public override void Draw(SyranexDrawingContext drawingContext)
        {
            if (LabelEntity == null)
            {
                base.Draw(drawingContext);
            }
            else
            {
                drawingContext.PushOpacity(0.5);
                LabelEntity.Position = Position.DotsToInches();
                RectangleGaugeBuilder.BuildEntity(new RectangleGaugePropertyAdapter(LabelEntity as GroupEntity));
                IRenderer renderer = RendererFactory.GetRenderer(LabelEntity.TypeId);
                RenderOverride renderOverride = new RenderOverride();
                renderer.Render(drawingContext, LabelEntity, DrawMode.Wysiwyg, renderOverride);   
            }
        }
        public override void CloneLabelEntity(IShape shape)
        {
            base.CloneLabelEntity(shape);
            _adapter = new RectangleGaugePropertyAdapter((GroupEntity)this.LabelEntity);
        }
        public override void Resize(double resizeX, double resizeY, Point anchorPoint)
        {
            if (LabelEntity == null)
            {
                base.Resize(resizeX, resizeY, anchorPoint);
            }
            else
            {
                RectangleGaugePropertyAdapter pa = new RectangleGaugePropertyAdapter(this.LabelEntity as GroupEntity);
                // Example: a 1 x 2 in gauge (H x W) resized by 0.5 both ways has a longer side of
                // 1 in. If the in-range area ends at 1.2 in, the resize is ignored and the preview
                // keeps its size.
                var heightInInches = pa.Height * resizeY;
                var widthInInches = pa.Width * resizeX;
                double sizeReference = widthInInches;
                if (heightInInches > widthInInches)
                {
                    sizeReference = heightInInches;
                }
                else
                {
                    sizeReference = widthInInches;
                }
                if (new double[] { pa.CautionRangeAreaOneStart + pa.CautionRangeAreaOneLength, pa.InRangeAreaStart + pa.InRangeAreaLength, pa.CautionRangeAreaTwoStart + pa.CautionRangeAreaTwoLength }.Max() > sizeReference)
                {
                    return;
                }
                pa.Height = heightInInches;
                pa.Width = widthInInches;
                // The adapter keeps inches, while the preview's own Height and Width are in dots.
                Height = heightInInches.InchesToDots();
                Width = widthInInches.InchesToDots();
            }
        }

        public override void ResizeInRangeArea()
        {
            RectangleGaugeBuilder.BuildEntity(this._adapter);
        }

    }
}
