/*
 * Draws the rotational arrow preview while a shape is being created or edited. Draw moves the
 * entity to the preview position, rebuilds it and renders it at half opacity. Resize scales the
 * entity size in inches and mirrors it in dots. CloneLabelEntity must run before any Set method,
 * since those use the _adapter it creates and rebuild the entity after each change.
 */
using System.Windows;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.Renderers;
using PrintEngine.UDF;

namespace LabelEditor.EquipmentVisuals
{
	public class RotationalArrowShapePreview : ShapePreviewBase
	{
		private RotationalArrowPropertyAdapter _adapter;

		internal RotationalArrowPropertyAdapter EntityAdapter
		{
			get { return _adapter; }
		}

		public override void Draw(PrintEngine.Common.Framework.Renderers.SyranexDrawingContext drawingContext)
		{
			// With no entity yet, drawing and resizing fall back to the base preview behaviour.
			if (LabelEntity == null)
			{
				base.Draw(drawingContext);
				return;
			}
			// Position is held in dots, but the entity stores inches.
			LabelEntity.Position = Position.DotsToInches();
			RotationalArrowBuilder.BuildEntity(new RotationalArrowPropertyAdapter(LabelEntity as GroupEntity));

			drawingContext.PushOpacity(.5d);
			var renderer = RendererFactory.GetRenderer(LabelEntity.TypeId);
			renderer.Render(drawingContext, LabelEntity, DrawMode.HighResolution, new RenderOverride());
			drawingContext.Pop();
		}

		public override void Resize(double resizeX, double resizeY, Point anchorPoint)
		{
			if (LabelEntity == null)
			{
				base.Resize(resizeX, resizeY, anchorPoint);
				return;
			}
			var adapter = new RotationalArrowPropertyAdapter(LabelEntity as GroupEntity);
			// Example: a 2 by 1 inch entity resized by 1.5 in X and 2 in Y becomes 3 by 2 inches,
			// and the preview takes those sizes in dots.
			adapter.Height *= resizeY;
			adapter.Width *= resizeX;
			Height = adapter.Height.InchesToDots();
			Width = adapter.Width.InchesToDots();
		}

		public override void CloneLabelEntity(IShape shape)
		{
			base.CloneLabelEntity(shape);
			_adapter = new RotationalArrowPropertyAdapter((GroupEntity)LabelEntity);
		}

		internal void SetArrowStemWidth(double arrowStemWidth)
		{
			_adapter.ArrowStemWidth = arrowStemWidth;
			RotationalArrowBuilder.BuildEntity(_adapter);
		}

		internal void SetArrowHeadHeight(double arrowHeadHeight)
		{
			_adapter.ArrowHeadLength = arrowHeadHeight;
			RotationalArrowBuilder.BuildEntity(_adapter);
		}

		internal void SetArrowHeadWidth(double arrowHeadWidth)
		{
			_adapter.ArrowHeadWidth = arrowHeadWidth;
			RotationalArrowBuilder.BuildEntity(_adapter);
		}
	}
}
