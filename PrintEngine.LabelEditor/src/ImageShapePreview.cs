/*
 * Previews an image label entity at half opacity during editing, resizing the entity either freely
 * or with one shared factor when the image has a fixed sizing type.
 */
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using System.Windows;
using PrintEngine.Common.Framework.Extensions;

namespace PrintEngine.LabelEditor
{
    public class ImageShapePreview : ShapePreviewBase
    {
        #region Properties

        public ImageEntity UdfImage => LabelEntity as ImageEntity;

        #endregion

        public ImageShapePreview()
        {
            BorderThickness = 1;
        }

        /// <summary>
        /// Any sizing type other than FreeSize keeps proportions by applying the smaller factor to
        /// both axes, so resizeX 2 and resizeY 1.5 both become 1.5. Without an ImageEntity the
        /// factors pass through unchanged.
        /// </summary>
        protected override void OnApplyResizing(double resizeX, double resizeY, Point anchorPoint)
        {
            if (UdfImage != null && UdfImage.SizeType != SizingType.FreeSize)
            {
                if (resizeX < resizeY)
                {
                    resizeY = resizeX;
                }
                else
                {
                    resizeX = resizeY;
                }

                this.LabelEntity.Resize(resizeX, resizeY);
            }
            else
            {
                this.LabelEntity.Resize(resizeX, resizeY);
            }
        }

        public override void Draw(SyranexDrawingContext drawingContext)
        {
            // The preview's dot position is copied into the entity in inches first, so the render
            // follows the drag.
            this.LabelEntity.Position = this.Position.DotsToInches();

            // Opacity is pushed before rendering and popped after, so only this entity draws at
            // half strength.
            drawingContext.PushOpacity(0.5);
            IRenderer renderer = RendererFactory.GetRenderer(this.LabelEntity.TypeId);
            RenderOverride overrides = new RenderOverride { DrawTransparentBackground = true };
            renderer.Render(drawingContext, this.LabelEntity, overrides: overrides);
            drawingContext.Pop();
        }
    }
}
