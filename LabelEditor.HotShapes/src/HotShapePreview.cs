/*
 * Previews a shape by rendering its label entity at half opacity with a transparent background, at
 * the preview Position converted from dots to inches. Without an entity it falls back to the base
 * drawing, and resizing is passed straight to the entity.
 */
using System.Windows;
using System.Windows.Controls;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintRenderers = PrintEngine.Renderers;
using PrintEngine.UDF;

namespace LabelEditor.HotShapes
{
    public class HotShapePreview : ShapePreviewBase
	{
		#region Constructors

		public HotShapePreview()
			: base()
		{
			BorderThickness = 1.0;
		}

		#endregion

		#region Methods

		public override void Draw(PrintEngine.Common.Framework.Renderers.SyranexDrawingContext drawingContext)
		{
            if ( LabelEntity != null )
            {
                // Writing the preview Position to the entity before rendering makes the drawn
                // entity follow the preview.
                LabelEntity.Position = Position.DotsToInches();
                // The matching Pop below keeps later drawing from staying at half opacity.
                drawingContext.PushOpacity(0.5);

                var renderer = PrintRenderers.RendererFactory.GetRenderer(LabelEntity.TypeId);
                var renderOverride = new PrintRenderers.RenderOverride { DrawTransparentBackground = true };
                renderer.Render(drawingContext, LabelEntity, PrintRenderers.DrawMode.Label, renderOverride);
                drawingContext.Pop();
            }
            else
                base.Draw(drawingContext);
		}

		#endregion

		#region Overriden Methods

		protected override void OnApplyResizing(double resizeX, double resizeY, Point anchorPoint)
		{
			LabelEntity.Resize(resizeX, resizeY);
		}
		#endregion
	}
}
