/*
 * Lays out and scrolls label previews as a virtualizing panel: items come from the owning
 * ItemsControl and are grouped by GroupID, and the groups sit side by side, or are stacked in
 * Portrait mode. Each measure pass updates the viewport, extent and scroll offset, finds the items
 * whose scaled rectangles meet the viewport, realizes their containers through the
 * ItemContainerGenerator and removes the rest. Arrange scales the whole panel by the zoom ratio
 * through its render transform and divides each item's offset by that ratio so the scale restores
 * it. CalcItemOffset derives every position from group sizes, a centering offset and the scroll
 * offset.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Linq;
using PrintEngine.LabelPartsDB;

namespace TORVOVO.BatchPrint.App
{
    public class PrintPreviewPanel : VirtualizingPanel, IScrollInfo
    {
        private PreviewControlDisplayMode _displayMode;
        private System.Windows.Media.TranslateTransform _transform;
        
        /// <summary>
        /// Passes the mode to every item, and each item then re-derives its Size and transforms;
        /// this setter itself requests no new layout pass.
        /// </summary>
        public PreviewControlDisplayMode DisplayMode 
        {
            get { return _displayMode; }
            set
             {
                 _displayMode  = value;
                 foreach (var item in AllItems)
                 {
                     item.DisplayMode = _displayMode;
                 }
             }
        }

        /// <summary>
        /// Rebuilt from the owner's Items on every read, in item order and keeping only
        /// PrintPreviewItem entries; positions in this list are used as generator indices. It is
        /// empty while the panel has no owner, as in the constructor.
        /// </summary>
        private List<PrintPreviewItem> AllItems
        {
            get 
            {
                var owner = ItemsControl.GetItemsOwner(this);
                if (owner == null)
                    return new List<PrintPreviewItem>();

                return owner.Items.OfType<PrintPreviewItem>().ToList();
            }

        }
        public static readonly DependencyProperty LabelOutlineSizeProperty =
            DependencyProperty.Register("LabelOutlineSize", typeof(Size?), typeof(PrintPreviewPanel));

        /// <summary>
        /// Unscaled size of the outline OnRender draws behind the items; null turns the outline
        /// off.
        /// </summary>
        public Size? LabelOutlineSize
        {
            get { return (Size?)GetValue(LabelOutlineSizeProperty); }
            set { SetValue(LabelOutlineSizeProperty, value); }
        }

        /// <summary>
        /// Zoom as a percentage; 100 means a scale ratio of 1.0.
        /// </summary>
        int _zoomFactor = 100;

        public PrintPreviewPanel()
        {
            CanVerticallyScroll = false;
            CanHorizontallyScroll = false;
            DisplayMode = PreviewControlDisplayMode.Landscape;
        }


        /// <summary>
        /// Measure has to run again because the extent, the item offsets and the set of visible
        /// items all scale with the zoom.
        /// </summary>
        public void SetZoom(int printPreviewZoomFactor)
        {
            _zoomFactor = printPreviewZoomFactor;
            InvalidateVisual();
            InvalidateMeasure();
        }

        #region public double ExtentHeight

        /// <summary>
        /// Extent, viewport and offsets are all in scaled units: CalculateExtent multiplies by the
        /// zoom ratio, and the viewport is the size passed to measure.
        /// </summary>
        public double ExtentHeight
        {
            get { return _extent.Height; }
        }

        #endregion public double ExtentHeight

        #region public double ExtentWidth

        public double ExtentWidth
        {
            get { return _extent.Width; }
        }

        #endregion public double ExtentWidth

        #region public double HorizontalOffset

        public double HorizontalOffset
        {
            get { return _offset.X; }
        }

        #endregion public double HorizontalOffset

        #region public double VerticalOffset

        public double VerticalOffset
        {
            get { return _offset.Y; }
        }

        #endregion public double VerticalOffset

        #region public double ViewportHeight

        public double ViewportHeight
        {
            get { return _viewPort.Height; }
        }

        #endregion public double ViewportHeight

        #region public double ViewportWidth

        public double ViewportWidth
        {
            get { return _viewPort.Width; }
        }

        #endregion public double ViewportWidth

        #region public void LineDown()

        /// <summary>
        /// Line steps move 10 units, wheel steps 100 vertically and 10 horizontally, and page steps
        /// one viewport; each goes through the clamping setters.
        /// </summary>
        public void LineDown()
        {
            SetVerticalOffset(VerticalOffset + 10);
        }

        #endregion public void LineDown()

        #region public void LineLeft()

        public void LineLeft()
        {
            SetHorizontalOffset(HorizontalOffset - 10);
        }

        #endregion public void LineLeft()

        #region public void LineRight()

        public void LineRight()
        {
            SetHorizontalOffset(HorizontalOffset + 10);
        }

        #endregion public void LineRight()

        #region public void LineUp()

        public void LineUp()
        {
            SetVerticalOffset(VerticalOffset - 10);
        }

        #endregion public void LineUp()

        #region public Rect MakeVisible(Visual visual, Rect rectangle)

        /// <summary>
        /// Hands the rectangle back without changing the offset, so requests to bring an item into
        /// view do not scroll.
        /// </summary>
        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            return rectangle;
        }

        #endregion public Rect MakeVisible(Visual visual, Rect rectangle)

        #region public void MouseWheelDown()

        public void MouseWheelDown()
        {
            SetVerticalOffset(VerticalOffset + 100);
        }

        #endregion public void MouseWheelDown()

        #region public void MouseWheelLeft()

        public void MouseWheelLeft()
        {
            SetHorizontalOffset(HorizontalOffset - 10);
        }

        #endregion public void MouseWheelLeft()

        #region public void MouseWheelRight()

        public void MouseWheelRight()
        {
            SetHorizontalOffset(HorizontalOffset + 10);
        }

        #endregion public void MouseWheelRight()

        #region public void MouseWheelUp()

        public void MouseWheelUp()
        {
            SetVerticalOffset(VerticalOffset - 100);
        }

        #endregion public void MouseWheelUp()

        #region public void PageDown()

        public void PageDown()
        {
            SetVerticalOffset(VerticalOffset + _viewPort.Height);
        }

        #endregion public void PageDown()

        #region public void PageLeft()

        public void PageLeft()
        {
            SetHorizontalOffset(HorizontalOffset - _viewPort.Width);
        }

        #endregion public void PageLeft()

        #region public void PageRight()

        public void PageRight()
        {
            SetHorizontalOffset(HorizontalOffset + _viewPort.Width);
        }

        #endregion public void PageRight()

        #region public void PageUp()

        public void PageUp()
        {
            SetVerticalOffset(VerticalOffset - _viewPort.Height);
        }

        #endregion public void PageUp()

        #region public void SetHorizontalOffset(double offset)

        /// <summary>
        /// Clamps the offset to 0 .. extent - viewport, and to 0 when the content fits. Example:
        /// extent 1000, viewport 300 and a request of 800 give 700, and -5 gives 0. Measure is
        /// invalidated because the set of visible items depends on the offset.
        /// </summary>
        public void SetHorizontalOffset(double offset)
        {
            if (offset < 0 || _viewPort.Width >= _extent.Width)
            {
                offset = 0;
            }
            else
            {
                if (offset + _viewPort.Width >= _extent.Width)
                {
                    offset = _extent.Width - _viewPort.Width;
                }
            }

            _offset.X = offset;

            if (ScrollOwner != null)
            {
                ScrollOwner.InvalidateScrollInfo();
            }

            InvalidateMeasure();
            InvalidateVisual();
        }

        #endregion public void SetHorizontalOffset(double offset)

        #region public void SetVerticalOffset(double offset)

        /// <summary>
        /// Clamps like the horizontal setter, using heights.
        /// </summary>
        public void SetVerticalOffset(double offset)
        {
            if (offset < 0 || _viewPort.Height >= _extent.Height)
            {
                offset = 0;
            }
            else
            {
                if (offset + _viewPort.Height >= _extent.Height)
                {
                    offset = _extent.Height - _viewPort.Height;
                }
            }

            _offset.Y = offset;

            if (ScrollOwner != null)
                ScrollOwner.InvalidateScrollInfo();

            InvalidateMeasure();
            InvalidateVisual();
        }

        #endregion public void SetVerticalOffset(double offset)

        #region public bool CanHorizontallyScroll { get; set; }

        public bool CanHorizontallyScroll { get; set; }

        #endregion public bool CanHorizontallyScroll { get; set; }

        #region public bool CanVerticallyScroll { get; set; }

        public bool CanVerticallyScroll { get; set; }

        #endregion public bool CanVerticallyScroll { get; set; }

        #region public ScrollViewer ScrollOwner { get; set; }

        public ScrollViewer ScrollOwner { get; set; }

        #endregion public ScrollViewer ScrollOwner { get; set; }

        #region protected override Size ArrangeOverride(Size finalSize)

        /// <summary>
        /// Scales the panel by the zoom ratio, then arranges each realized child at its viewport
        /// offset divided by that ratio so the scale puts it back: at zoom 50, an offset of (100,
        /// 40) is arranged at (200, 80). Children keep their unscaled Size, with 0.01 taken off a
        /// non-zero width, and every child must be a PrintPreviewItem for the cast.
        /// </summary>
        protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
        {
            double scaleRatio = GetScaleRatio();
            this.RenderTransform = new ScaleTransform(scaleRatio, scaleRatio);

            for (int i = 0; i < Children.Count; i++)
            {
                PrintPreviewItem child = ((PrintPreviewItem)Children[i]);
                Point itemOffset = CalcItemOffset(child);
                var adjustedSize = new Size(child.Size.Width == 0 ? 0 : child.Size.Width - 0.01, child.Size.Height);
                child.Arrange(new Rect(itemOffset.X / scaleRatio, itemOffset.Y / scaleRatio, adjustedSize.Width, adjustedSize.Height));
            }
        
            return finalSize;

        }

        #endregion protected override Size ArrangeOverride(Size finalSize)

        #region protected override System.Windows.Size MeasureOverride(System.Windows.Size availableSize)

        /// <summary>
        /// The order matters: scroll info comes first so that viewport, extent and offset are
        /// current, then visibility, realization and cleanup are computed against them.
        /// </summary>
        protected override System.Windows.Size MeasureOverride(System.Windows.Size availableSize)
        {
            UpdateScrollInfo(availableSize);
            var visibleLabelIndices = GenerateListOfVisibleLabels();
            RealizePreview(visibleLabelIndices);
            CleanUpItems(visibleLabelIndices);            
            System.Windows.Size returnSize = availableSize;
            // WPF rejects an infinite desired size from a measure, so an unbounded axis falls back
            // to the base measurement.
            if (availableSize.Height == double.PositiveInfinity || availableSize.Width == double.PositiveInfinity)
                returnSize = base.MeasureOverride(availableSize);
            return returnSize;
        }

        #endregion protected override System.Windows.Size MeasureOverride(System.Windows.Size availableSize)

        #region protected override void OnRender(DrawingContext drawingContext)

        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {

            // The outline is drawn only when a size is set and items exist; it is filled with the
            // first item's BackColor, and its position is the centering offset divided by the zoom
            // ratio because the panel's render transform scales it back.
            if (LabelOutlineSize != null && AllItems.Any())
            {
                var _scaleRatio = this.GetScaleRatio();
                var offset = GetFirstItemOffset();

                var backgroundBrush = new System.Windows.Media.SolidColorBrush(AllItems.First().BackColor);
                System.Windows.Rect backgroundRectangle = new System.Windows.Rect(new System.Windows.Point(offset.X / _scaleRatio, offset.Y / _scaleRatio), new System.Windows.Size(LabelOutlineSize.Value.Width, LabelOutlineSize.Value.Height));
                backgroundBrush.Freeze();
                drawingContext.DrawRectangle(backgroundBrush, new System.Windows.Media.Pen(System.Windows.Media.Brushes.Gray, 1.0), backgroundRectangle);
            }

            base.OnRender(drawingContext);
        }        

        #endregion protected override void OnRender(DrawingContext drawingContext)

        #region private void UpdateScrollInfo(Size availableSize)

        /// <summary>
        /// Update the information used for scrolling.
        /// </summary>
        /// <param name="availableSize"></param>
        private void UpdateScrollInfo(System.Windows.Size availableSize)
        {
            // Tells the ScrollViewer only when the viewport or the extent actually changes, then
            // pulls the offset back if it now runs past the end, such as after zooming out or
            // growing the viewport.
            if (availableSize != _viewPort)
            {
                _viewPort = availableSize;

                if (ScrollOwner != null)
                    ScrollOwner.InvalidateScrollInfo();
            }

            System.Windows.Size extent = CalculateExtent();
            if (extent != _extent)
            {
                _extent = extent;
                if (ScrollOwner != null)
                    ScrollOwner.InvalidateScrollInfo();
            }            

            // Each term is rounded to even before subtracting. Example: extent 1000, viewport 400
            // and offset 700 give -100, so the offset drops to 600, and the setter clamps and
            // invalidates it.
            var horizontalLimit = System.Math.Round(_extent.Width, System.MidpointRounding.ToEven) -
                              System.Math.Round(_viewPort.Width, System.MidpointRounding.ToEven) -
                              System.Math.Round(_offset.X, System.MidpointRounding.ToEven);

            var verticalLimit = System.Math.Round(_extent.Height, System.MidpointRounding.ToEven) -
                              System.Math.Round(_viewPort.Height, System.MidpointRounding.ToEven) -
                              System.Math.Round(_offset.Y, System.MidpointRounding.ToEven);

            if (horizontalLimit < 0)
            {
                _offset.X -= System.Math.Abs(horizontalLimit);
                SetHorizontalOffset(_offset.X);
            }

            if (verticalLimit < 0)
            {
                _offset.Y -= System.Math.Abs(verticalLimit);
                SetVerticalOffset(_offset.Y);
            }                

        }

        #endregion private void UpdateScrollInfo(Size availableSize)

        #region private List<int> GenerateListOfVisibleLabels()

        /// <summary>
        /// Places each item with CalcItemOffset, sizes it by its DisplaySize times the zoom ratio,
        /// and tests it against the viewport rectangle at the origin; an empty viewport yields no
        /// visible items.
        /// </summary>
        private List<int> GenerateListOfVisibleLabels()
        {
            var visibleLabelIndices = new List<int>();
            var generator = ItemContainerGenerator;
            if (generator == null)
                return visibleLabelIndices;

            var items = AllItems;
            System.Windows.Rect panelRectangle = new System.Windows.Rect(new System.Windows.Point(0,0), _viewPort);
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                generator.IndexFromGeneratorPosition(new GeneratorPosition(i, 0));
                var offset = CalcItemOffset(item);

                var _scaleRatio = this.GetScaleRatio();
                System.Windows.Rect itemRectangle = new System.Windows.Rect(offset, new System.Windows.Size(item.DisplaySize.Width * _scaleRatio, item.DisplaySize.Height * _scaleRatio));

                if (panelRectangle.Width != 0 && panelRectangle.Height != 0 && panelRectangle.IntersectsWith(itemRectangle))
                    visibleLabelIndices.Add(i);
            }

            return visibleLabelIndices;
        }

        #endregion private List<int> GenerateListOfVisibleLabels()

        #region private System.Windows.Size CalculateExtent()

        /// <summary>
        /// Portrait mode stacks the groups, so the widest group sets the width and the heights add
        /// up; other modes line them up, so widths add up and the tallest group sets the height.
        /// Example: groups of 300 x 500 and 200 x 400 in Landscape mode give 500 x 500, or 250 x
        /// 250 at zoom 50.
        /// </summary>
        private System.Windows.Size CalculateExtent()
        {
            double width = 0;
            double height = 0;

            foreach (var group in AllItems.GroupBy(x => x.GroupID))
            {
                var groupSize = GetGroupSize(group);

                if (DisplayMode == PreviewControlDisplayMode.Portrait)
                {
                    width = Math.Max(width, groupSize.Width);
                    height += groupSize.Height;
                }
                else
                {
                    width += groupSize.Width;
                    height = Math.Max(height, groupSize.Height);
                }
            }

            var _scaleRatio = this.GetScaleRatio();

            return new System.Windows.Size(width * _scaleRatio, height * _scaleRatio);
        }
        
        #endregion private System.Windows.Size CalculateExtent()

        #region private void RealizePreview(List<int> images)

        private void RealizePreview(List<int> visibleLabelIndices)
        {
            foreach (var item in visibleLabelIndices)
            {
                RealizePreviewItem(item);
            }
        }

        #endregion private void RealizePreview(List<int> images)

        #region private void RealizePreviewItem(int index)

        /// <summary>
        /// An Offset of 0 means the item already has a container at child position Index; otherwise
        /// Index names the nearest realized item before it, so the new child goes one place after.
        /// Example: with containers for items 0 and 5, item 3 maps to Index 0 and Offset 3 and is
        /// inserted as child 1, keeping children in item order.
        /// </summary>
        private void RealizePreviewItem(int index)
        {
            var children = InternalChildren;
            var generator = ItemContainerGenerator;

            GeneratorPosition position = generator.GeneratorPositionFromIndex(index);
            int childIndex = position.Offset == 0 ? position.Index : position.Index + 1;

            // Passing true lets GenerateNext also return an existing container, which it reports
            // with newlyRealized false.
            using (generator.StartAt(position, GeneratorDirection.Forward, true))
            {
                bool newlyRealized;
                var child = generator.GenerateNext(out newlyRealized) as PrintPreviewItem;
                if (newlyRealized)
                {
                    if (childIndex >= children.Count)
                    {
                        AddInternalChild(child);
                    }
                    else
                    {
                        InsertInternalChild(childIndex, child);
                    }
                }

                // Every visible child is prepared and measured on each pass, new or not, at its
                // own Size rather than the panel's available size.
                generator.PrepareItemContainer(child);
                child.Measure(new System.Windows.Size(child.Size.Width, child.Size.Height));
            }
        }

        #endregion private void RealizePreviewItem(int index)

        #region private void CleanUpItems(List<int> images)

        /// <summary>
        /// Walks the children backwards so that removing one does not shift the positions still to
        /// be visited. GeneratorPosition(i, 0) names the i-th realized container; a container whose
        /// item is not visible is removed from the generator and then from the children, keeping
        /// the two lists aligned.
        /// </summary>
        private void CleanUpItems(List<int> visibleLabelIndices)
        {
            var generator = ItemContainerGenerator;
            for (int i = InternalChildren.Count - 1; i >= 0; i--)
            {
                GeneratorPosition position = new GeneratorPosition(i, 0);
                int itemIndex = generator.IndexFromGeneratorPosition(position);
                if(!visibleLabelIndices.Contains(itemIndex))
                {
                    generator.Remove(position, 1);
                    RemoveInternalChildRange(i, 1);
                }              
            }
        }

        #endregion private void CleanUpItems(List<int> images)

        #region private Point CalcItemOffset(int index)

        /// <summary>
        /// Returns an item's top-left in viewport coordinates at the current zoom. Groups before
        /// the item's group add their width (their height in portrait mode), then the offset
        /// inside the group is added, and the scroll offset is taken off.
        /// </summary>
        private System.Windows.Point CalcItemOffset(PrintPreviewItem item)
        {
            var childpoint = default(System.Windows.Point);

            double _scaleRatio = GetScaleRatio();

            var groups = AllItems.GroupBy(x => x.GroupID);
            // Starts from the centering offset, so content that fits the viewport sits centered
            // before scrolling is applied.
            var firstItemOffset = GetFirstItemOffset();

            foreach (var group in groups)
            {
                if (group.Any(x => x == item))
                {
                    var offsetInGroup = item.OffsetInGroup;
                    var labelOffset = 0d;

                    // A portrait part on continuous output takes OffsetInGroup.Y from the group
                    // top; otherwise Y counts up from the group bottom. Example: group height 600,
                    // item height 200 and OffsetInGroup.Y 100 place the item 300 down.
                    if (item.LabelDesignFile.PartInfo.OutputOrientation == LabelOutputOrientation.Portrait && item.OutputPartInfo.IsContinuous)
                        labelOffset = offsetInGroup.Y;
                    else
                        labelOffset = GetGroupSize(group).Height - item.DisplaySize.Height - offsetInGroup.Y;

                    firstItemOffset.X += (offsetInGroup.X) * _scaleRatio;
                    firstItemOffset.Y += (labelOffset) * _scaleRatio;
                    break;
                }
                else
                {
                    var groupSize = GetGroupSize(group);
                    if (DisplayMode == PreviewControlDisplayMode.Portrait)
                        firstItemOffset.Y += groupSize.Height * _scaleRatio;
                    else
                        firstItemOffset.X += groupSize.Width * _scaleRatio;
                }                
            }

            childpoint.X = firstItemOffset.X - HorizontalOffset;
            childpoint.Y = firstItemOffset.Y - VerticalOffset;

            return childpoint;
        }

        /// <summary>
        /// The returned Width is the summed column widths from GroupHeight, while the Height is the
        /// printable page width (Landscape mode) or length (other modes) times ColumnsPerSheet
        /// times 96. ColumnsPerSheet must not be zero, because the decimal division throws on zero.
        /// </summary>
        private System.Windows.Size GetGroupSize(IGrouping<Guid, PrintPreviewItem> group)
        {
            PrintPreviewItem childItem = group.First();
            // Example: 5 items with ColumnsPerSheet 2 give Columns 2 and Rows 3, while a single
            // item gives Columns 1 and Rows 1.
            int Columns = group.Count() < childItem.OutputPartInfo.ColumnsPerSheet ? group.Count() : childItem.OutputPartInfo.ColumnsPerSheet;
            int Rows = (int)Math.Ceiling((decimal)group.Count() / childItem.OutputPartInfo.ColumnsPerSheet);
            int layoutColumns;
            // A non-continuous design part uses Rows as its layout column count unless the output
            // is continuous and portrait, which uses Columns; a continuous design part always uses
            // Columns.
            if (childItem.LabelDesignFile.PartInfo.IsContinuous == false)
            {
                layoutColumns = childItem.OutputPartInfo.IsContinuous == false ? Rows : childItem.OutputPartInfo.OutputOrientation == LabelOutputOrientation.Portrait ? Columns : Rows;
            }
            else
            {
                layoutColumns = Columns;
            }

            var groupheight = GroupHeight(group, layoutColumns);
            double width = (childItem.DisplayMode == PreviewControlDisplayMode.Landscape ? childItem.OutputPartInfo.LabelPagePrintableWidth : childItem.OutputPartInfo.LabelPagePrintableLength) * childItem.OutputPartInfo.ColumnsPerSheet * 96;

            // When the stacked height exceeds that page dimension by more than the last item's
            // ContentOffset.X, the layout is computed again with Rows columns.
            if ((groupheight.Height - width) > group.Last().ContentOffset.X)
            {
                layoutColumns = Rows;
                groupheight = GroupHeight(group, layoutColumns);
            }

            return new System.Windows.Size(groupheight.Width, width);
        }

        /// <summary>
        /// Deals the items out round-robin by index modulo columns; the widest item of each bucket
        /// adds to the width, and the tallest bucket's summed heights give the height. Example: 5
        /// items of 100 x 200 in 2 columns form buckets {0, 2, 4} and {1, 3}, giving 200 x 600. The
        /// column count must be positive, because the modulo throws on zero.
        /// </summary>
        private static System.Windows.Size GroupHeight(IGrouping<Guid, PrintPreviewItem> group, int columns)
        {
            var data = group.Select((x, i) => new { index = i, item = x }).GroupBy(x => x.index % columns).ToArray();
            double totalWidth = data.Sum(x => x.Max(i => i.item.DisplaySize.Width));
            double MaxHeight = data.Max(x => x.Sum(i => i.item.DisplaySize.Height));

            return new System.Windows.Size(totalWidth, MaxHeight);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Converts the percentage to a factor: 100 gives 1.0 and 150 gives 1.5.
        /// </summary>
        private double GetScaleRatio()
        {
            return this._zoomFactor / 100.0;
        }

        /// <summary>
        /// Scroll state in scaled units: the extent comes from CalculateExtent, the viewport from
        /// the last measure size, and the offset from the clamping setters.
        /// </summary>
        System.Windows.Size _extent = new System.Windows.Size(0, 0);
        System.Windows.Size _viewPort = new System.Windows.Size(0, 0);
        Point _offset = new System.Windows.Point(0, 0);

        /// <summary>
        /// Centers the extent in the viewport on each axis and uses 0 on any axis where the extent
        /// is larger, based on the values stored by the last UpdateScrollInfo. Example: viewport
        /// 800 x 600 and extent 500 x 400 give (150, 100).
        /// </summary>
        Point GetFirstItemOffset()
        {
            double _totalItemHeight = 0;
            double _totalItemWidth = 0;

            if (this.DisplayMode == PreviewControlDisplayMode.Portrait)
            {
                if (_extent.Height <= _viewPort.Height)
                    _totalItemHeight = (_viewPort.Height - _extent.Height) / 2;
                _totalItemWidth = (_viewPort.Width - _extent.Width) / 2;
                if (_totalItemWidth < 0)
                    _totalItemWidth = 0;
            }
            else
            {
                if (_extent.Width <= _viewPort.Width)
                    _totalItemWidth = (_viewPort.Width - _extent.Width) / 2;
                _totalItemHeight = (_viewPort.Height - _extent.Height) / 2;
                if (_totalItemHeight < 0)
                    _totalItemHeight = 0;
            }

            return new System.Windows.Point(_totalItemWidth, _totalItemHeight);
        }

        #endregion
    }
}
