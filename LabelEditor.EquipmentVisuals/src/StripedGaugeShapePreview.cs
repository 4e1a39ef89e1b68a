using LabelEditor.EquipmentVisuals;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.LabelEditor;
using PrintEngine.LabelEditor.Shapes;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using System.Windows;
using System.Windows.Media;

namespace LabelEditor.EquipmentVisuals
{
    public class StripedGaugeShapePreview : BaseRectangleGaugeShapePreview
    {
        /// <summary>
        /// Draws this shape with the specified drawing context.
        /// </summary>
        public override void Draw(SyranexDrawingContext drawingContext)
        {
            // Without an entity yet, as early in a drag, the plain base preview is drawn.
            if (LabelEntity == null)
            {
                base.Draw(drawingContext);
                return;
            }

            // The preview is drawn half transparent.
            drawingContext.PushOpacity(.5);
            // Preview position is in dots while the entity is stored in inches.
            LabelEntity.Position = Position.DotsToInches();

            //  Build the objects based on the label entity's properties
            StripedGaugeBuilder.BuildEntity(new StripedGaugePropertyAdapter(LabelEntity as GroupEntity));

            //  Draw the actual gauge.
            RenderOverride renderOyerride = new RenderOverride();
            RendererFactory.GetRenderer(LabelEntity.TypeId).Render(drawingContext, LabelEntity, DrawMode.Normal, renderOyerride);
        }

        /// <summary>
        /// Resizes the shape based on a resize amount from the resize handles
        /// </summary>
        /// <param name="resizeX">The resize X amount</param>
        /// <param name="resizeY">The resize Y amount</param>
        /// <param name="anchorPoint">The anchor point to perform the resize from</param>
        public override void Resize(double resizeX, double resizeY, System.Windows.Point anchorPoint)
        {
            if (LabelEntity == null)
            {
                base.Resize(resizeX, resizeY, anchorPoint);
                return;
            }

            // Entity sizes are in inches, so the scale factors multiply inches here.
            var rectPropertyAdapter = new RectangleGaugePropertyAdapter(LabelEntity as PrintEngine.UDF.GroupEntity);
            double requestHeight = rectPropertyAdapter.Height * resizeY;
            double requestwidth = rectPropertyAdapter.Width * resizeX;

            //  Get the largest requested side - width or height.
            double requestMax = requestwidth;

            if (requestHeight > requestwidth)
            {
                requestMax = requestHeight;
            }
            else
            {
                requestMax = requestwidth;
            }

            // A resize that would leave the in-range area beyond the longer side is ignored
            // entirely, e.g. start 1.5 plus length 1.0 rejects any longer side under 2.5 inches.
            if (rectPropertyAdapter.InRangeAreaStart + rectPropertyAdapter.InRangeAreaLength > requestMax)
            {
                return;
            }

            rectPropertyAdapter.Height = requestHeight;
            rectPropertyAdapter.Width = requestwidth;

            // The entity keeps inches while the preview visual takes dots.
            Height = requestHeight.InchesToDots();
            Width = requestwidth.InchesToDots();
        }

        /// <summary>
        /// Draws the in-range boundary lines rotated about the gauge centre.
        /// </summary>
        private void DrawInRangeAreaSelectionHandle(
           System.Windows.Media.DrawingContext drawingContext, BaseRectangleGaugePropertyAdapter entityAdapter)
        {
            //**** All of this to handle rotation.. We draw the In-range-Handle without rotation, apply rotation, 
            //then unrotate to be able to draw the rotated element..
            // Set the transformation for the drawing.
            var midPoint = new Rect(entityAdapter.Position.X, entityAdapter.Position.Y, entityAdapter.Width, entityAdapter.Height).InchesToDots().GetCenter();
            // Rotating about the centre in dots matches the rectangle converted to dots below.
            RotateTransform transform = new RotateTransform(Rotation, midPoint.X, midPoint.Y);

            drawingContext.PushTransform(transform);

            //  We must draw this area at the absolute location because we will rotate it..
            Rect rectAbsoulte = new Rect(entityAdapter.Position.X + entityAdapter.InRangeAreaStart, entityAdapter.Position.Y, entityAdapter.InRangeAreaLength, entityAdapter.Height).InchesToDots();

            // Line thickness is divided by zoom so it stays about one screen pixel, e.g. 200% zoom
            // gives 0.5.
            double uiUnzoomFactor = 1.0;

            if (OriginalShape != null)
            {
                var eventArgs = new GetZoomFactorEventArgs(HandleBase.GetZoomFactorEvent, this);
                RaiseEvent(eventArgs);
                // A missing zoom factor is treated as 100%.
                var zoomFactor = eventArgs.ZoomFactor ?? 100;
                uiUnzoomFactor = 1.0 / (zoomFactor / 100.0);
            }

            Pen inRangeHandlePen = new Pen(new SolidColorBrush(Colors.Black), uiUnzoomFactor);

            // Each boundary line is drawn only when it falls inside the gauge width.
            if (entityAdapter.InRangeAreaStart < entityAdapter.Width)// Draw left line
            {
                drawingContext.DrawLine(inRangeHandlePen, rectAbsoulte.TopLeft, rectAbsoulte.BottomLeft);
            }
            if (entityAdapter.InRangeAreaStart + entityAdapter.InRangeAreaLength < entityAdapter.Width) // Draw right line
            {
                drawingContext.DrawLine(inRangeHandlePen, rectAbsoulte.TopRight, rectAbsoulte.BottomRight);
            }
            // Pops the rotation pushed above; the push and pop must stay paired.
            drawingContext.Pop();
        }
    }
}
