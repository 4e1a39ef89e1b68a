/*
 * Previews a gradient scale gauge while it is drawn or resized on the label. When the preview
 * holds a label entity, Draw rebuilds that entity through GradientScaleBuilder at the preview
 * position and renders it half transparent. Without an entity it falls back to the base preview.
 * Resize scales the entity's size in inches and, depending on the ending type, either rescales
 * each range start and length with the shape or refuses a size too small for the caution and
 * in-range areas. BuildForPrinting is copied from the source shape on clone and passed to every
 * build.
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
    public class GradientScaleShapePreview : BaseRectangleGaugeShapePreview
    {
        public bool BuildForPrinting { get; set; }
        public override void Draw(SyranexDrawingContext drawingContext)
        {
            if (LabelEntity == null)
            {
                base.Draw(drawingContext);
            }
            else
            {
                drawingContext.PushOpacity(0.5);
                // The preview's position is held in dots while the entity works in inches, so it
                // is converted before the build lays the scale out.
                LabelEntity.Position = Position.DotsToInches();
                var builder = new GradientScaleBuilder(new GradientScalePropertyAdapter(LabelEntity as GroupEntity));
                builder.Build(BuildForPrinting);
                IRenderer renderer = RendererFactory.GetRenderer(LabelEntity.TypeId);
                RenderOverride renderOverride = new RenderOverride();
                renderer.Render(drawingContext, LabelEntity, DrawMode.Wysiwyg, renderOverride);   
            }
        }
        public override void Resize(double resizeX, double resizeY, Point anchorPoint)
        {
            if (LabelEntity == null)
            {
                base.Resize(resizeX, resizeY, anchorPoint);
                return;
            }
            GradientScalePropertyAdapter pa = new GradientScalePropertyAdapter(LabelEntity as GroupEntity);
            var heightInInches = pa.Height * resizeY;
            var widthInInches = pa.Width * resizeX;
            // In Ratio mode the range areas grow with the shape, and factor works out to the new
            // longer side divided by the old longer side. Example with old size 1 x 2 in (H x W):
            // resizing to 3 x 2 flips the orientation, so factor = 3 / 2 = 1.5. Resizing to 1.5 x
            // 3 keeps the orientation, so factor = resizeX = 1.5.
            if (pa.EndingCalcType == EndingType.Ratio)
            {
                var factor = 1.0;
                var widthGreaterThanHeight = heightInInches > widthInInches;
                var heightGreaterThanWidth = pa.Height > pa.Width;
                if (heightGreaterThanWidth == widthGreaterThanHeight)
                {
                    factor = heightGreaterThanWidth ? resizeY : resizeX;
                }
                else
                {
                    factor = widthGreaterThanHeight ? heightInInches / pa.Width : widthInInches / pa.Height;
                }
                pa.InRangeAreaStart *= factor;
                pa.InRangeAreaLength *= factor;
                pa.CautionRangeAreaOneStart *= factor;
                pa.CautionRangeAreaOneLength *= factor;
                pa.CautionRangeAreaTwoStart *= factor;
                pa.CautionRangeAreaTwoLength *= factor;
                pa.OutRangeAreaOneStart *= factor;
                pa.OutRangeAreaOneLength *= factor;
                pa.OutRangeAreaTwoStart *= factor;
                pa.OutRangeAreaTwoLength *= factor;
            }
            else
            {
                // Otherwise the areas keep their size. The whole resize is dropped when the
                // furthest end of the caution and in-range areas would lie beyond the new longer
                // side.
                double sizeReference = widthInInches;
                if (heightInInches > widthInInches)
                {
                    sizeReference = heightInInches;
                }
                else
                {
                    sizeReference = widthInInches;                    
                }
                if (new double[] { pa.CautionRangeAreaOneStart+pa.CautionRangeAreaOneLength, pa.InRangeAreaStart+pa.InRangeAreaLength,pa.CautionRangeAreaTwoStart+pa.CautionRangeAreaTwoLength }.Max()>sizeReference)
                {
                    return;
                }
            }
            pa.Height = heightInInches;
            pa.Width = widthInInches;
            // The adapter keeps inches, while the preview's own Height and Width are in dots.
            Height = heightInInches.InchesToDots();
            Width = widthInInches.InchesToDots();
        }      
        public override void CloneLabelEntity(IShape theShape)
        {
            base.CloneLabelEntity(theShape);
            // The cast throws if the source shape is not a LeanBaseShape.
            this.BuildForPrinting = ((LeanBaseShape)theShape).BuildForPrinting;
        }
        public override void ResizeInRangeArea()   
        {
            GradientScaleBuilder builder = new GradientScaleBuilder(new GradientScalePropertyAdapter(LabelEntity as GroupEntity));
            builder.Build(BuildForPrinting);
        }
    }
}
