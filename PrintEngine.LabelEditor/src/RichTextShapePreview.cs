/*
 * Draws an editor preview of a rich-text entity and keeps its text fitted while the preview is
 * resized. Draw first writes the preview's position, held in dots, back to the entity in inches.
 * At half opacity it then either draws a dash-dot outline when the text value is empty or hands
 * the entity to the renderer registered for its shape type. Resize lets the base class compute the
 * new geometry. When the original shape has auto-fit on, it then fits the original's text to the
 * new size and copies the fitted value into the preview's own entity.
 */
using System.Windows;
using System.Windows.Media;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using PrintEngine.Common.Framework.Renderers;

namespace PrintEngine.LabelEditor
{
    public class RichTextShapePreview : ShapePreviewBase
    {
        public RichTextEntity UdfRichText
        {
            get { return LabelEntity as RichTextEntity; }
        }

        public RichTextShapePreview()
        {
            BorderThickness = 1;
        }

        public override void Draw(SyranexDrawingContext drawingContext)
        {
            LabelEntity.Position = this.Position.DotsToInches();
            // Pushed once for both branches and removed by the last Pop, so the empty branch has
            // to balance its own rotation push.
            drawingContext.PushOpacity(0.5);

            if (UdfRichText.Value.IsEmpty)
            {
                Point textCenter = Bounds.GetCenter();
                drawingContext.PushTransform(new RotateTransform(Rotation, textCenter.X, textCenter.Y));

                drawingContext.DrawRectangle(Brushes.Transparent,
                                     new Pen(Brushes.Black, BorderThickness) { DashStyle = DashStyles.DashDot },
                                     Bounds);
                drawingContext.Pop();
            }
            else
            {
                IRenderer renderer = RendererFactory.GetRenderer(LabelEntity.ShapeTypeId);
                var htOverrides = new RenderOverride { DrawTransparentBackground = true };
                renderer.Render(drawingContext, UdfRichText, DrawMode.Normal, htOverrides);

            }
            drawingContext.Pop();
        }


        public override void Resize(double resizeX, double resizeY, Point anchorPoint)
        {
            base.Resize(resizeX, resizeY, anchorPoint);
            RichTextShape richTextShape = OriginalShape as RichTextShape;
            // AutoFit is read from the original shape rather than from the preview's cloned
            // entity.
            if (richTextShape != null && richTextShape.AutoFit)
            {
                PrintEngine.Renderers.ITextRenderer textRenderer = RendererFactory.GetRenderer(richTextShape.UdfRichText.TypeId) as PrintEngine.Renderers.ITextRenderer;
                if (textRenderer != null)
                {
                    Size boundsSize = new Size(Width, Height);
                    textRenderer.AutoFitTextToBounds(richTextShape.UdfRichText, boundsSize);
                    // The fitting ran on the original shape's entity, so its result is copied into
                    // the clone that Draw renders.
                    this.UdfRichText.Value = richTextShape.UdfRichText.Value;
                }
            }
        }
    }
}
