/*
 * Draws a label in WPF at a size that fits its layout slot while keeping the label's proportions.
 * LabelSize works out the label's dot size from the region's sub-label dimensions, an optional
 * length override and the part's output orientation. MeasureOverride uses that size both as the
 * natural size and as the shape to scale into the space offered. OnRender wraps the WPF context in
 * a SyranexDrawingContext, paints the background and border, and then hands each label entity to
 * the renderer chosen for its type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.LabelEditor.Common;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Common.Framework;
using PrintEngine.PrinterServices;
using PrintEngine.Renderers;

namespace LabelPreview
{
    using PrintEngine.Common.Framework.Renderers;

    public class NewLabelPreview : Control
    {
        private Region _region;
        private LabelPartInfo _partInfo;

        public LabelContent CurrentLabelContent  {get; private set;}
        public Region CurrentRegion { get { return _region; } }
        public LabelPartInfo PartInfo { get { return _partInfo; } }

        /// <summary>
        /// Converts the region's sub-label width and height from inches to dots and swaps them when
        /// the part prints in portrait: a 4 x 2 inch sub-label becomes (w, h) dots, and in portrait
        /// the size returned is (h, w). It is Size.Empty if either the region or the part info is
        /// null.
        /// </summary>
        public Size LabelSize
        {
            get
            {
                if (_region != null && _partInfo != null)
                {
                    var width = _region.PageProperties.SubLabelWidth.InchesToDots();
                    var height = _region.PageProperties.SubLabelHeight.InchesToDots();

                    // The override replaces only the height, and this happens before the
                    // orientation swap, so in portrait it ends up as the width.
                    if (CurrentLabelContent.OverrideLabelLength.HasValue)
                    {
                        height = CurrentLabelContent.OverrideLabelLength.Value.PartDimensionInInches().InchesToDots();
                    }

                    var outputOrientation = _partInfo.OutputOrientation;

                    return new Size(outputOrientation == LabelOutputOrientation.Portrait
                        ? height
                        : width, outputOrientation == LabelOutputOrientation.Portrait ? width : height);
                }
                return Size.Empty;
            }
        }

        public Color LabelBackground { get; set; }

        public NewLabelPreview(LabelContent labelContent, Region region, LabelPartInfo partInfo)
        
        {
            this.CurrentLabelContent = labelContent;
            _region = region;
            _partInfo = partInfo;
            // Anything an entity renderer draws beyond RenderSize is cut off.
            this.ClipToBounds = true;
        }

        /// <summary>
        /// Scales the label uniformly so that its larger ratio to the available size becomes 1. For
        /// a 400 x 200 label in a 100 x 100 slot, xRatio is 4, yRatio is 2 and ratio is 1/4, which
        /// gives 100 x 50.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            // With unbounded space there is nothing to fit into, so the label's natural dot size
            // is used if it is known.
            if (Double.IsInfinity(availableSize.Height) || Double.IsInfinity(availableSize.Width))
            {
                if (this.CurrentLabelContent != null && !LabelSize.IsEmpty)
                    return LabelSize;
                else
                    return base.MeasureOverride(availableSize);
            }
            // Without content the control takes all the space it is offered.
            if (this.CurrentLabelContent == null)
                return availableSize;
            var xRatio = LabelSize.Width/availableSize.Width;
            var yRatio = LabelSize.Height/availableSize.Height;
            
            var ratio = 1/Math.Max(xRatio, yRatio);
            
            return new Size(LabelSize.Width*ratio, LabelSize.Height*ratio);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            return base.ArrangeOverride(finalSize);
        }

        protected sealed override void OnRender(DrawingContext wpfDrawingContext)
        {
            using (var drawingContext = SyranexDrawingContext.Create(wpfDrawingContext, SyranexDrawingContext.AutoClose.PassThrough, SyranexDrawingContext.MonochromizeMode.IgnoreTransparency, null, null, false))
            {
                base.OnRender(drawingContext.WpfDrawingContext);
                if (this.CurrentLabelContent == null)
                    return;

                //draw background
                var rect = new Rect(new Point(0, 0), this.RenderSize);
                // The background comes from the region's BackColor. Freezing makes the brush
                // unmodifiable so WPF need not track changes to it.
                var brush = new SolidColorBrush(_region.BackColor);
                brush.Freeze();
                drawingContext.DrawRectangle(brush, new Pen(Brushes.Gray, 1), rect);

                //draw labelEntities on the whole label
                foreach (var entity in CurrentLabelContent.LabelEntities)
                {
                    // Entities are drawn in list order, so later entities paint over earlier ones.
                    var renderer = RendererFactory.GetRenderer(entity.TypeId);
                    renderer.Render(drawingContext, entity, DrawMode.LabelEditor);
                }
                base.OnRender(drawingContext.WpfDrawingContext);
            }
        }
        
    }
}
