/*
 * Draws and resizes a half-transparent preview of an angle arrow while it is being edited. Draw
 * copies the preview's dot-based position and size into the entity in inches, rebuilds the arrow
 * geometry, renders it, and adds a dashed guide line during a rotation drag. Resize scales the
 * entity but keeps its width and height no smaller than the stem and head dimensions allow. Once
 * CloneLabelEntity has stored an adapter over the cloned entity, the internal setters each change
 * one arrow dimension and rebuild at once.
 */
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.LabelEditor;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace LabelEditor.EquipmentVisuals
{
    public class AngleArrowShapePreview : ShapePreviewBase
    {
        /// <summary>
        /// Used for both the dash and the gap, so dashes and spaces are equally long.
        /// </summary>
        private const double DashLength = 5;


        /// <summary>
        /// Only assigned in CloneLabelEntity, so the Set methods below rely on that call having
        /// happened first.
        /// </summary>
        internal AngleArrowPropertyAdapter _adapter;


        /// <summary>
        /// Initializes a new instance of the <see cref="AngleArrowShapePreview"/> class.
        /// </summary>
        public AngleArrowShapePreview()
        {
            BorderThickness = 1;
        }

        public override void Draw(SyranexDrawingContext drawingContext)
        {
            if (LabelEntity == null)
            {
                base.Draw(drawingContext);
                return;
            }

            // The preview tracks geometry in dots while the entity stores inches. Writing the
            // values back before rebuilding makes the rendered arrow match the size being dragged.
            LabelEntity.Position = Position.DotsToInches();
            LabelEntity.Width = Width.DotsToInches();
            LabelEntity.Height = Height.DotsToInches();

            AngleArrowBuilder.BuildEntity(new AngleArrowPropertyAdapter(LabelEntity as GroupEntity));

            // Pop restores the previous opacity so later drawing is not also faded.
            drawingContext.PushOpacity(.5);
            RendererFactory.GetRenderer(LabelEntity.TypeId).Render(drawingContext, LabelEntity, DrawMode.Screen);
            drawingContext.Pop();

            // The guide line from the rotation anchor to the handle is drawn only when a resize
            // tool is active and its handle is a rotation handle.
            IResizeTool tool = Label.CurrentTool as IResizeTool;

            if (tool != null)
            {
                BaseRotationHandle rotationHandle = tool.Handle as BaseRotationHandle;

                if (rotationHandle != null)
                {
                    DrawDashedLine(drawingContext, rotationHandle.AnchorPoint, rotationHandle.Location);
                }
            }
        }

        public override void Resize(double resizeX, double resizeY, Point anchorPoint)
        {
            base.Resize(resizeX, resizeY, anchorPoint);

            AngleArrowPropertyAdapter adapter = new AngleArrowPropertyAdapter(LabelEntity as GroupEntity);

            double newHeight = adapter.Height * resizeY;
            double newWidth = adapter.Width * resizeX;

            // A stem width is the floor when neither side is set. With stem 0.2, head length 0.5
            // and head width 0.6 inches, a one-sided arrow gives 0.7 and 0.6, and a two-sided
            // arrow gives 0.2 + 0.5 + 0.4 = 1.1 for both.
            double minWidth = adapter.ArrowStemWidth;
            double minHeight = adapter.ArrowStemWidth;

            if (adapter.IsLeftSidedArrow && !adapter.IsRightSidedArrow)
            {
                minWidth = adapter.ArrowStemWidth + adapter.ArrowHeadLength;
                minHeight = adapter.ArrowStemWidth + (adapter.ArrowHeadWidth - adapter.ArrowStemWidth);
            }

            if (adapter.IsRightSidedArrow && !adapter.IsLeftSidedArrow)
            {
                minWidth = adapter.ArrowStemWidth + adapter.ArrowHeadLength;
                minHeight = adapter.ArrowStemWidth + (adapter.ArrowHeadWidth - adapter.ArrowStemWidth);
            }

            if (adapter.IsLeftSidedArrow && adapter.IsRightSidedArrow)
            {
                minWidth = adapter.ArrowStemWidth + adapter.ArrowHeadLength + (adapter.ArrowHeadWidth - adapter.ArrowStemWidth);
                minHeight = adapter.ArrowStemWidth + adapter.ArrowHeadLength + (adapter.ArrowHeadWidth - adapter.ArrowStemWidth);
            }

            newHeight = newHeight < minWidth ? minWidth : newHeight;
            newWidth = newWidth < minHeight ? minHeight : newWidth;

            adapter.Height = newHeight;
            adapter.Width = newWidth;

            Height = newHeight.InchesToDots();
            Width = newWidth.InchesToDots();
        }

        private void DrawDashedLine(SyranexDrawingContext drawingContext, Point startPoint, Point endPoint)
        {
            GetZoomFactorEventArgs zoomFactorArgs = new GetZoomFactorEventArgs(HandleBase.GetZoomFactorEvent, this);
            RaiseEvent(zoomFactorArgs);
            // Falls back to 100 when no handler supplies a zoom. Thickness is divided by zoom/100,
            // so at 200 the pen is 0.5 and appears one unit wide on screen.
            int zoomFactor = zoomFactorArgs.ZoomFactor.HasValue ? zoomFactorArgs.ZoomFactor.Value : 100;

            const double DefaultPenThickness = 1;
            double adjustedPenThickness = DefaultPenThickness / (zoomFactor / 100d);

            Pen dashedLineStrokeColor =
               new Pen(new SolidColorBrush(Colors.Black), adjustedPenThickness);

            dashedLineStrokeColor.DashStyle = new DashStyle(new List<double> { DashLength, DashLength }, 0);
            drawingContext.DrawLine(dashedLineStrokeColor, startPoint, endPoint);
        }

        public override void CloneLabelEntity(IShape shape)
        {
            base.CloneLabelEntity(shape);
            // The cast throws if the cloned entity is not a GroupEntity.
            _adapter = new AngleArrowPropertyAdapter((GroupEntity)LabelEntity);
        }

        internal void SetCornerRadius(double radius)
        {
            _adapter.CornerRadius = radius;
            AngleArrowBuilder.BuildEntity(_adapter);
        }

        internal void SetArrowStemWidth(double arrowStemWidth)
        {
            _adapter.ArrowStemWidth = arrowStemWidth;
            AngleArrowBuilder.BuildEntity(_adapter);
        }

        internal void SetArrowHeadHeight(double arrowHeadHeight)
        {
            _adapter.ArrowHeadLength = arrowHeadHeight;
            AngleArrowBuilder.BuildEntity(_adapter);
        }

        internal void SetArrowHeadWidth(double arrowHeadWidth)
        {
            _adapter.ArrowHeadWidth = arrowHeadWidth;
            AngleArrowBuilder.BuildEntity(_adapter);
        }
    }
}
