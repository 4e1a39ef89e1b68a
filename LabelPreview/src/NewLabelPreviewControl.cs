/*
 * Lays label previews out on a sheet-like grid inside a WPF virtualizing panel that does its own
 * scrolling through IScrollInfo. LoadDesign builds one template preview for each label content in
 * every region of a design. Either RefreshPreview overload then copies those templates into the
 * list that is actually laid out: all of them, or per print range with copies and optional
 * reversal. Each measure pass recomputes viewport and extent, applies any pending zoom-to-fit, and
 * finds the label indices that intersect the viewport. It creates containers for those through the
 * owning ItemsControl's generator and removes the rest. Arrange then places each child at
 * CalcLabelOffset, scaled by a percentage zoom property that is bounded by minimum and maximum
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

using PrintEngine.UDF;
using PrintEngine.LabelPartsDB;

using PrintEngine.LabelEditor;

using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Printing;

namespace LabelPreview
{
    /// <summary>
    /// Its children are PrintLabelPreview containers produced by the owning ItemsControl's
    /// generator. It computes its own extent, viewport and offset for the ScrollViewer that owns
    /// it.
    /// </summary>
    public class NewLabelPreviewControl : VirtualizingPanel, IScrollInfo
    {
        /// <summary>
        /// Previews actually laid out, indexed by item index. Either RefreshPreview overload
        /// rebuilds this list, and RealizeLabelPreview copies its entries into the owner's Items
        /// one slot at a time as they become visible.
        /// </summary>
        private List<PrintLabelPreview> _labelPreviews;
        /// <summary>
        /// Template previews, one per label content of the loaded design. Continuous layouts sum
        /// their sizes for offsets and extent, and the print-range refresh searches this list by
        /// label number.
        /// </summary>
        private List<PrintLabelPreview> _designLabelPreviews;
        private int _currentPageNumber;
        /// <summary>
        /// Pending zoom-to-fit mode set by ZoomToFitWindow. It is applied in every MeasureOverride
        /// until it is changed; None leaves the zoom alone.
        /// </summary>
        private ZoomToFitWindowDirection m_ZoomToFitDirection;
        #region IScrollInfo interface functions and properties

        /// <summary>
        /// Zoom percentage used as the property default and as the fit result for an axis whose
        /// size can't be measured.
        /// </summary>
        private const int DEFAULT_ZOOM = 100;

        private ScrollViewer _scrollOwner;
        private bool _canScrollHorizontal;
        private bool _canScrollVertical;
        /// <summary>
        /// Extent and viewport are in zoomed device units; the extent is CalculateExtent's dot size
        /// times the zoom ratio.
        /// </summary>
        private Size _extent;
        private Size _viewport;
        private Point _offset;

        /// <summary>
        /// Installed as this panel's RenderTransform. Its X and Y hold the negated scroll offset,
        /// so the panel's content moves opposite to the scroll.
        /// </summary>
        private TranslateTransform _scrollTransform;

        #endregion

        //Dependency property for zoom factor to zoom into label images
        public static readonly DependencyProperty ZoomFactorProperty = DependencyProperty.Register("ZoomFactor",
                                                                                            typeof(int),
                                                                                            typeof(NewLabelPreviewControl),
                                                                                            new PropertyMetadata(DEFAULT_ZOOM, OnZoomFactorChanged));
        /// <summary>
        /// Starts as a fresh LabelPartInfo, so LabelCreationPartInfo returns null only after null
        /// is assigned to it.
        /// </summary>
        private LabelPartInfo _labelCreationPartInfo = new LabelPartInfo();

        /// <summary>
        /// Lower zoom bound, default 10. MinimumZoomFactorChanged throws for values of zero or
        /// less, or for values above MaximumZoomFactor.
        /// </summary>
        public static readonly DependencyProperty MinimumZoomFactorProperty = DependencyProperty.Register("MinimumZoomFactor",
                                                                                           typeof(int),
                                                                                           typeof(NewLabelPreviewControl),
                                                                                           new PropertyMetadata(10, MinimumZoomFactorChanged));

        /// <summary>
        /// Upper zoom bound, default 800. MaximumZoomFactorChanged throws for values of zero or
        /// less, or for values below MinimumZoomFactor.
        /// </summary>
        public static readonly DependencyProperty MaximumZoomFactorProperty = DependencyProperty.Register("MaximumZoomFactor",
                                                                                           typeof(int),
                                                                                           typeof(NewLabelPreviewControl),
                                                                                           new PropertyMetadata(800, MaximumZoomFactorChanged));

        /// <summary>
        /// Subscribes to its own ZoomFactorChanged event so that any zoom change triggers a new
        /// measure and render, and installs the scroll transform as the RenderTransform.
        /// </summary>
        public NewLabelPreviewControl()
        {
            this._labelPreviews = new List<PrintLabelPreview>();
            this._designLabelPreviews = new List<PrintLabelPreview>();
            // The background stays gray until a design is rendered; OnRender then switches it to
            // transparent and paints gray only over the extent.
            this.Background = Brushes.LightGray;

            //initialized to 0 height and 0 width
            this._viewport = new Size(0, 0);
            this._extent = new Size(0, 0);
            this.ZoomFactorChanged += new EventHandler<EditorPropertyChangedEventArgs>(NewLabelPreviewControl_ZoomFactorChanged);
            this._scrollTransform = new TranslateTransform();
            this.RenderTransform = this._scrollTransform;
        }

        /// <summary>
        /// 1-based; LoadDesign resets it to 1.
        /// </summary>
        public int CurrentPageNumber
        {
            get { return _currentPageNumber; }
            set { _currentPageNumber = value; }
        }

        public Design CurrentDesign { get; set; }

        /// <summary>
        /// Sheet geometry that every layout calculation reads: columns, rows, margins, gaps, label
        /// size, orientation and the continuous flag. CalcLabelOffset and CalculateExtent read it
        /// without a null check, so it must be set while previews exist.
        /// </summary>
        public LabelPartInfo PartInfo { get; set; }

        public LabelPartInfo LabelCreationPartInfo
        {
            get { return _labelCreationPartInfo; }
            set { _labelCreationPartInfo = value; }
        }

        /// <summary>
        /// Raised from OnZoomFactorChanged after the new zoom passes the range check; the
        /// constructor subscribes this control's own invalidation handler.
        /// </summary>
        public event EventHandler<EditorPropertyChangedEventArgs> ZoomFactorChanged;

        #region IScrollInfo Properties

        public double VerticalOffset
        {
            get { return this._offset.Y; }
        }

        public double HorizontalOffset
        {
            get { return this._offset.X; }
        }

        public double ViewportHeight
        {
            get { return this._viewport.Height; }
        }

        public double ViewportWidth
        {
            get { return this._viewport.Width; }
        }

        public bool CanHorizontallyScroll
        {
            get { return this._canScrollHorizontal; }
            set { this._canScrollHorizontal = value; }
        }

        public bool CanVerticallyScroll
        {
            get { return this._canScrollVertical; }
            set { this._canScrollVertical = value; }
        }

        public double ExtentHeight
        {
            get { return this._extent.Height; }
        }

        public double ExtentWidth
        {
            get { return this._extent.Width; }
        }

        public ScrollViewer ScrollOwner
        {
            get { return this._scrollOwner; }
            set { this._scrollOwner = value; }
        }

        /// <summary>
        /// Sheet width from raw PartInfo values: twice the left margin, plus one label dimension
        /// per column, plus one gap between each pair of adjacent columns. For example, margin 5,
        /// dimension 100, 3 columns and gap 2 give 10 + 300 + 4 = 314. Continuous parts use Width
        /// as the per-column dimension and other parts use Height. Returns 0 when there is no part
        /// info.
        /// </summary>
        private double TotalLabelsWidth
        {
            get
            {
                if (this.PartInfo == null)
                {
                    return 0;
                }
                if (this.PartInfo.IsContinuous)
                {
                    return this.PartInfo.MarginLeft * 2 + this.PartInfo.Width * this.PartInfo.ColumnsPerSheet + this.PartInfo.GapHorizontal * (this.PartInfo.ColumnsPerSheet - 1);
                }
                else
                {
                    return this.PartInfo.MarginLeft * 2 + this.PartInfo.Height * this.PartInfo.ColumnsPerSheet + this.PartInfo.GapHorizontal * (this.PartInfo.ColumnsPerSheet - 1);
                }
            }
        }

        /// <summary>
        /// Sheet height built the same way as TotalLabelsWidth, from the top margin, RowsPerSheet
        /// and the vertical gap.
        /// </summary>
        private double TotalLabelsHeight
        {
            get
            {
                if (this.PartInfo == null)
                {
                    return 0;
                }
                if (this.PartInfo.IsContinuous)
                {
                    return this.PartInfo.MarginTop * 2 + this.PartInfo.Width * this.PartInfo.RowsPerSheet + this.PartInfo.GapVertical * (this.PartInfo.RowsPerSheet - 1);
                }
                else
                {
                    return this.PartInfo.MarginTop * 2 + this.PartInfo.Height * this.PartInfo.RowsPerSheet + this.PartInfo.GapVertical * (this.PartInfo.RowsPerSheet - 1);
                }
            }
        }

        /// <summary>
        /// Zoom in percent: at 100 labels are drawn at their dot size, at 200 at twice that.
        /// Setting a value outside the minimum/maximum range throws from OnZoomFactorChanged.
        /// </summary>
        public int NewLabelPreviewZoomFactor
        {
            get { return (int)this.GetValue(ZoomFactorProperty); }
            set { this.SetValue(ZoomFactorProperty, value); }
        }

        public int MinimumZoomFactor
        {
            get { return (int)this.GetValue(MinimumZoomFactorProperty); }
            set { this.SetValue(MinimumZoomFactorProperty, value); }
        }

        public int MaximumZoomFactor
        {
            get { return (int)this.GetValue(MaximumZoomFactorProperty); }
            set { this.SetValue(MaximumZoomFactorProperty, value); }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Stores the design and part info, resets scroll state to the origin, and rebuilds the
        /// template previews from every label content of every region, in region order. It does not
        /// rebuild the laid-out list or invalidate layout, so a RefreshPreview call is needed
        /// before anything shows.
        /// </summary>
        public void LoadDesign(Design design, LabelPartInfo partInfo)
        {
            this.CurrentDesign = design;
            this.PartInfo = partInfo;
            //re-initialized to 0 height and 0 width
            this._viewport = new Size(0, 0);
            this._extent = new Size(0, 0);
            this._offset = new Point(0, 0);
            this._scrollTransform = new TranslateTransform();

            this._designLabelPreviews.Clear();
            // A null design or null Regions collection throws a NullReferenceException here.
            foreach (Region region in design.Regions)
            {
                foreach (LabelContent labelContent in region.LabelContents)
                {
                    PrintLabelPreview labelPreview = new PrintLabelPreview(labelContent, region,
                                                                     partInfo);

                    this._designLabelPreviews.Add(labelPreview);
                }
            }

            CurrentPageNumber = 1;

        }

        /// <summary>
        /// Rebuilds the laid-out list from the print ranges. For each range it finds the template
        /// whose label number equals StartLabel − 1 and adds Copies fresh previews of it. For
        /// example, ranges {StartLabel 2, Copies 3} and {StartLabel 1, Copies 1} give three
        /// previews of label number 1 followed by one of label number 0. A range whose label isn't
        /// found adds nothing.
        /// </summary>
        public void RefreshPreview(PrintOptions printOptions)
        {
            // The panel must be the items host of an ItemsControl, because GetItemsOwner returns
            // null otherwise. Clearing Items drops the old slots so that RealizeLabelPreview
            // refills them from the new list on the next measure.
            var itemsControl = ItemsControl.GetItemsOwner(this);
            itemsControl.Items.Clear();

            this._labelPreviews.Clear();
            for (int i = 0; i < printOptions.PrintRanges.Count; i++)
            {
                var currentRange = printOptions.PrintRanges[i];
                var labelPreview = _designLabelPreviews.FirstOrDefault(preview => preview.CurrentLabelContent.LabelNumber == currentRange.StartLabel - 1);

                if (labelPreview != null)
                {
                    for (int j = 0; j < currentRange.Copies; j++)
                    {
                        var printLabelPreview = new PrintLabelPreview(labelPreview.CurrentLabelContent, labelPreview.CurrentRegion, labelPreview.PartInfo);
                        _labelPreviews.Add(printLabelPreview);
                    }
                }
            }

            // Reversal runs after every copy has been added, so the whole sequence is reversed and
            // not each range separately.
            if (printOptions.PrintLabelsInReverse)
            {
                _labelPreviews.Reverse();
            }
            // Invalidating measure makes MeasureOverride recompute the extent and create
            // containers for the visible previews.
            InvalidateVisual();
            InvalidateMeasure();
        }

        /// <summary>
        /// Shows each template preview once, in design order, by copying it into a new preview.
        /// Unlike the other overload it calls Measure directly with the current render size instead
        /// of only invalidating.
        /// </summary>
        public void RefreshPreview()
        {
            var itemsControl = ItemsControl.GetItemsOwner(this);
            itemsControl.Items.Clear();

            this._labelPreviews.Clear();
        
            foreach (PrintLabelPreview labelPreview in this._designLabelPreviews)
            {
                var printLabelPreview = new PrintLabelPreview(labelPreview.CurrentLabelContent, labelPreview.CurrentRegion, labelPreview.PartInfo);
                    this._labelPreviews.Add(printLabelPreview);
            }

            this.Measure(this.RenderSize);
        }
        /// <summary>
        /// Clears out any generated previews
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        public void ClearPreview()
        {
            // With CurrentDesign null, ArrangeOverride, the realization step in MeasureOverride
            // and OnRender all skip label work. With both lists empty, the visible-index list is
            // empty too, so CleanupItems removes every child on the next measure.
            CurrentDesign = null;
            PartInfo = null;
            
            this._designLabelPreviews.Clear();
            this._labelPreviews.Clear();
            this.InvalidateMeasure();
      
            this.InvalidateVisual();
        }

        /// <summary>
        /// Only records the mode. The zoom is computed in the next MeasureOverride, once the
        /// viewport is known, and is applied again on every later measure until None is set.
        /// </summary>
        public void ZoomToFitWindow(ZoomToFitWindowDirection direction)
        {
            m_ZoomToFitDirection = direction;
        }

        /// <summary>
        /// Computes, for each axis, the zoom in percent at which the unzoomed extent fits the
        /// viewport, and clamps each result to the minimum/maximum bounds. It then applies the
        /// horizontal or vertical result as the direction asks, or the smaller of the two for any
        /// other direction except None.
        /// </summary>
        private void ZoomToFitWindowExecute(ZoomToFitWindowDirection direction)
        {
            if (direction != ZoomToFitWindowDirection.None)
            {
                int zoomHorizontal = NewLabelPreviewControl.DEFAULT_ZOOM;
                int zoomVertical = NewLabelPreviewControl.DEFAULT_ZOOM;

                // The extent is already multiplied by the zoom ratio, and the GetScaleRatio factor
                // below cancels that out. For example, a 1600-wide unzoomed extent in an 800-wide
                // viewport gives 50 at zoom 100 (800/1600×100×1), and gives 50 again at zoom 50
                // (800/800×100×0.5).
                Rect labelsRegion = this.LayoutTransform.Inverse.TransformBounds(new Rect(this._extent));
                
                // A zero or infinite size, as under an infinite measure constraint, leaves that
                // axis at the default of 100.
                if (_viewport.Width != 0 && labelsRegion.Width != 0 && !double.IsInfinity(_viewport.Width))
                {
                    zoomHorizontal = (int)((_viewport.Width / labelsRegion.Width) * 100 * GetScaleRatio());
                }

                if (_viewport.Height != 0 && labelsRegion.Height != 0 && !double.IsInfinity(_viewport.Height))
                {
                    zoomVertical = (int)((_viewport.Height / labelsRegion.Height) * 100 * GetScaleRatio());
                }

                // Clamping keeps the result inside the range OnZoomFactorChanged accepts; a value
                // outside it would throw.
                if (zoomHorizontal < MinimumZoomFactor)
                {
                    zoomHorizontal = MinimumZoomFactor;
                }

                if (zoomHorizontal > MaximumZoomFactor)
                {
                    zoomHorizontal = MaximumZoomFactor;
                }

                if (zoomVertical < MinimumZoomFactor)
                {
                    zoomVertical = MinimumZoomFactor;
                }

                if (zoomVertical > MaximumZoomFactor)
                {
                    zoomVertical = MaximumZoomFactor;
                }

                if (direction == ZoomToFitWindowDirection.Horizontal)
                {
                    // Setting the property during measure raises ZoomFactorChanged, whose handler
                    // invalidates measure again. A later pass that computes the same value fires
                    // nothing, because dependency properties only notify on a change.
                    this.NewLabelPreviewZoomFactor = zoomHorizontal;
                }
                else if (direction == ZoomToFitWindowDirection.Vertical)
                {
                    this.NewLabelPreviewZoomFactor = zoomVertical;
                }
                else
                {
                    // The smaller zoom is the one at which both axes fit.
                    if (zoomHorizontal < zoomVertical)
                    {
                        this.NewLabelPreviewZoomFactor = zoomHorizontal;
                    }
                    else
                    {
                        this.NewLabelPreviewZoomFactor = zoomVertical;
                    }
                }
            }
        }
        #endregion

        #region IScrollInfo Public Methods

        /// <summary>
        /// Line steps move 10 units and vertical wheel steps 100. Every step goes through
        /// SetVerticalOffset or SetHorizontalOffset, which clamp the result.
        /// </summary>
        public void LineDown()
        {
            this.SetVerticalOffset(this.VerticalOffset + 10);
        }

        public void LineLeft()
        {
            this.SetHorizontalOffset(this.HorizontalOffset - 10);
        }

        public void LineRight()
        {
            this.SetHorizontalOffset(this.HorizontalOffset + 10);
        }

        public void LineUp()
        {
            this.SetVerticalOffset(this.VerticalOffset - 10);
        }

        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            // Bringing a single label into view is not supported
            return rectangle;
        }

        public void MouseWheelDown()
        {
            this.SetVerticalOffset(this.VerticalOffset + 100);
        }

        public void MouseWheelLeft()
        {
            this.SetHorizontalOffset(this.HorizontalOffset - 10);
        }

        public void MouseWheelRight()
        {
            this.SetHorizontalOffset(this.HorizontalOffset + 10);
        }

        public void MouseWheelUp()
        {
            this.SetVerticalOffset(this.VerticalOffset - 100);
        }

        /// <summary>
        /// Page steps move by one viewport, so consecutive pages meet without overlap.
        /// </summary>
        public void PageDown()
        {
            this.SetVerticalOffset(this.VerticalOffset + this._viewport.Height);
        }

        public void PageLeft()
        {
            this.SetHorizontalOffset(this.HorizontalOffset - this._viewport.Width);
        }

        public void PageRight()
        {
            this.SetHorizontalOffset(this.HorizontalOffset + this._viewport.Width);
        }

        public void PageUp()
        {
            this.SetVerticalOffset(this.VerticalOffset - this._viewport.Height);
        }

        /// <summary>
        /// Clamps the offset to [0, extent − viewport]; a negative request, or content no wider
        /// than the viewport, gives 0. For example, extent 1000, viewport 400 and a request of 700
        /// give 600. It then makes the ScrollViewer reread its values, moves the transform, and
        /// invalidates layout so that the visible set is recomputed.
        /// </summary>
        public void SetHorizontalOffset(double offset)
        {
            if (offset < 0 || this._viewport.Width >= this._extent.Width)
            {
                offset = 0;
            }
            else
            {
                if (offset + this._viewport.Width >= this._extent.Width)
                {
                    offset = this._extent.Width - this._viewport.Width;
                }
            }
            this._offset.X = offset;

            if (this._scrollOwner != null)
                this._scrollOwner.InvalidateScrollInfo();

            this._scrollTransform.X = -offset;

            // Force us to realize the correct children
            this.InvalidateMeasure();
            this.InvalidateVisual();
        }

        /// <summary>
        /// Applies the same clamping and updates as SetHorizontalOffset, on the Y axis.
        /// </summary>
        public void SetVerticalOffset(double offset)
        {
            if (offset < 0 || this._viewport.Height >= this._extent.Height)
            {
                offset = 0;
            }
            else
            {
                if (offset + this._viewport.Height >= this._extent.Height)
                {
                    offset = this._extent.Height - this._viewport.Height;
                }
            }

            this._offset.Y = offset;

            if (this._scrollOwner != null)
                this._scrollOwner.InvalidateScrollInfo();

            this._scrollTransform.Y = -offset;

            // Force us to realize the correct children
            this.InvalidateMeasure();
            this.InvalidateVisual();
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Places each realized PrintLabelPreview at the position of its item index, arranged at
        /// its unscaled LabelSize and enlarged by a ScaleTransform set to the zoom ratio. Each
        /// child is mapped back to its item index through the generator, because child order
        /// follows generator positions and not the preview list.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            if (this.CurrentDesign != null)
            {
                double scaleRatio = GetScaleRatio();
                for (int i = 0; i < this.InternalChildren.Count; i++)
                {
                    // Children that are not PrintLabelPreview are left unarranged.
                    var child = this.Children[i] as PrintLabelPreview;
                    if (child != null)
                    {
                        int index = this.ItemContainerGenerator.IndexFromGeneratorPosition(new GeneratorPosition(i, 0));
                        Point location = this.CalcLabelOffset(index);

                        child.RenderTransform = new ScaleTransform(scaleRatio, scaleRatio);
                        child.Arrange(new Rect(location, child.LabelSize));
                    }
                }
            }

            // Reports the extent instead of the full bounds only when the content is smaller than
            // the bounds on both axes.
            if (_extent.Height < arrangeBounds.Height && _extent.Width < arrangeBounds.Width)
            {
                return base.ArrangeOverride(_extent);
            }
            else
            {
                return base.ArrangeOverride(arrangeBounds);
            }
        }

        /// <summary>
        /// Runs the virtualization pass in order: update viewport, extent and offset; apply any
        /// pending zoom-to-fit; find the indices whose label rectangles intersect the viewport;
        /// create containers for them; measure every child; remove the children that are no longer
        /// visible. Scroll info comes first because both the fit and the visibility test read the
        /// new viewport.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            UpdateScrollInfo(availableSize);

            ZoomToFitWindowExecute(this.m_ZoomToFitDirection);

            // The viewport starts at (0,0) because CalcLabelOffset already subtracts the scroll
            // offset from each label position.
            Rect logicalViewport = this.LayoutTransform.Inverse.TransformBounds(new Rect(new Point(0, 0), this._viewport));
            List<int> listOfVisibleIndices = GenerateListOfVisibleLabels(logicalViewport);

            if (this.CurrentDesign != null)
            {
                RealizeLabels(listOfVisibleIndices);
            }

            // Measure the child(ren)
            for (int i = 0; i < this.InternalChildren.Count; i++)
            {
                // Infinite space lets each child report its natural label size.
                this.InternalChildren[i].Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            }
            // Cleanup runs after realization, so a child that is still visible keeps its
            // container.
            CleanupItems(listOfVisibleIndices);

            Size sizeOverride = availableSize;
            // WPF does not accept an infinite size from a measure, so under an infinite constraint
            // the base measure result is returned instead of the constraint.
            if (availableSize.Height == double.PositiveInfinity || availableSize.Width == double.PositiveInfinity)
            {
                sizeOverride = base.MeasureOverride(availableSize);
            }

            return sizeOverride;
        }

        /// <summary>
        /// When a design is loaded, it paints gray only over the extent rectangle at the panel
        /// origin and makes the rest of the background transparent. The rectangle moves with the
        /// scroll transform along with the rest of the panel.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (this.CurrentDesign != null)
            {
                Rect region = new Rect(new Point(0, 0), new Size(this._extent.Width, this._extent.Height));

                this.Background = Brushes.Transparent;
                drawingContext.DrawRectangle(Brushes.LightGray, null, region);
            }

            base.OnRender(drawingContext);
        }

        #endregion

        #region Dependency Property Notifications
        /// <summary>
        /// For example, raising the minimum above 800 requires the maximum to be raised first, or
        /// this check on the maximum's side and the matching one for the minimum will throw.
        /// </summary>
        private static void MaximumZoomFactorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var thisLabelPreviewController = sender as NewLabelPreviewControl;
            if (thisLabelPreviewController != null)
            {
                if ((int)e.NewValue <= 0)
                {
                    throw new InvalidOperationException("MaximumZoomFactor must be greater than 0");
                }
                if ((int)e.NewValue < thisLabelPreviewController.MinimumZoomFactor)
                {
                    throw new InvalidOperationException("MaximumZoomFactor must be greater than or equal to MinimumZoomFactor");
                }
            }
        }

        /// <summary>
        /// For example, lowering the maximum below 10 requires the minimum to be lowered first.
        /// </summary>
        private static void MinimumZoomFactorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var thisLabelPreviewController = sender as NewLabelPreviewControl;
            if (thisLabelPreviewController != null)
            {
                if ((int)e.NewValue <= 0)
                {
                    throw new InvalidOperationException("MinimumZoomFactor must be greater than 0");
                }
                if ((int)e.NewValue > thisLabelPreviewController.MaximumZoomFactor)
                {
                    throw new InvalidOperationException("MinimumZoomFactor must be less than or equal to MaximumZoomFactor");
                }
            }
        }

        /// <summary>
        /// Throws for a zoom outside [MinimumZoomFactor, MaximumZoomFactor]; otherwise it forwards
        /// the change to ZoomFactorChanged subscribers.
        /// </summary>
        private static void OnZoomFactorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var thisLabelPreviewController = sender as NewLabelPreviewControl;
            if (thisLabelPreviewController != null)
            {
                int newZoomFactor = (int)e.NewValue;
                if (newZoomFactor < thisLabelPreviewController.MinimumZoomFactor || newZoomFactor > thisLabelPreviewController.MaximumZoomFactor)
                {
                    throw new InvalidOperationException("ZoomFactor value is out of range");
                }
                if (e.NewValue != e.OldValue && thisLabelPreviewController.ZoomFactorChanged != null)
                {
                    //Send EditorPropertyChangedEventArgs using e as constructor argument so that we can reverse operation if needed.
                    thisLabelPreviewController.ZoomFactorChanged(thisLabelPreviewController, new EditorPropertyChangedEventArgs(e));
                }
            }
        }
        #endregion

        /// <summary>
        /// Walks the children from last to first, so removing one doesn't shift the indices still
        /// to be visited. Each child's generator position (i, 0) is mapped to its item index, and
        /// the child is removed if that index is not in the visible list.
        /// </summary>
        private void CleanupItems(ICollection<int> listVisibleChildrenIndices)
        {
            // Cleanup any items that are not currently within the viewport
            var itemGenerator = this.ItemContainerGenerator;
            for (int i = this.InternalChildren.Count - 1; i >= 0; i--)
            {
                GeneratorPosition childGeneratorPosition = new GeneratorPosition(i, 0);
                int itemIndex = itemGenerator.IndexFromGeneratorPosition(childGeneratorPosition);
                if (!listVisibleChildrenIndices.Contains(itemIndex))
                {
                    // The generator and the child collection are changed together so that
                    // generator position i keeps matching child i.
                    itemGenerator.Remove(childGeneratorPosition, 1);
                    this.RemoveInternalChildRange(i, 1);
                }
            }
        }

        /// <summary>
        /// Returns the item indices whose label rectangle, placed by CalcLabelOffset at the zoomed
        /// label size, intersects the logical viewport. It first narrows the candidates to a range
        /// of rows and then tests each one; continuous parts test every template index instead. The
        /// list is empty when there are no previews or when the zoomed label height is zero or
        /// infinite.
        /// </summary>
        private List<int> GenerateListOfVisibleLabels(Rect logicalViewport)
        {
            List<int> listVisibleLabelIndices = new List<int>();

            if (this._labelPreviews.Count > 0)
            {
                double scaleRatio = GetScaleRatio();
                //it's possible to get infinity values from partinfo if somehow the width or the height gets into invalid value
                //rather than dealing with all possible instances, let's just set it to 0 value
                //so that it will make the control maintain its original position and scale
                if (double.IsInfinity(scaleRatio))
                {
                    scaleRatio = 0;
                }
            
                // Label height in dots: the part dimension is converted to inches, then to dots,
                // then scaled by the zoom ratio.
                double labelHeight = this.PartInfo.Height.PartDimensionInInches().InchesToDots() * scaleRatio;

                if (labelHeight == 0)
                {
                    //Potential fix for the cases where we do not know the height and we do 
                    //not want everything to fit on a row. (i.e. we show a column...
                    labelHeight = 10.0.InchesToDots();
                }

                double labelWidth = this.PartInfo.Width.PartDimensionInInches().InchesToDots() * scaleRatio;

                var labelSize = new Size(labelWidth, labelHeight);
                double virtualSize = labelSize.Height; //virtual dimension i.e. the one using virtual function
                
                if (virtualSize != 0 && virtualSize != double.PositiveInfinity)
                {
                    // Horizontal output lays rows out along X (see CalcLabelOffset), so the row
                    // range comes from the viewport's left and right edges divided by the label
                    // width.
                    if (PartInfo.OutputOrientation == LabelOutputOrientation.Horizontal)
                    {
                        // One row before the first is included so that a label partly visible at
                        // the left edge is still tested; the start never goes below 0.
                        int startRowIndex = Math.Max(Convert.ToInt32(Math.Floor(logicalViewport.Left * scaleRatio / labelSize.Width)) - 1, 0);
                        // This end row is used only when the viewport bottom is infinite.
                        int endRowIndex = 10000 / PartInfo.ColumnsPerSheet;
                        if (!Double.IsInfinity(logicalViewport.Bottom))
                        {
                            endRowIndex = Convert.ToInt32((Math.Ceiling((logicalViewport.Right * scaleRatio + this.HorizontalOffset) / labelSize.Width)));
                        }

                        // Rows convert to item indices at ColumnsPerSheet items per row. For
                        // example, 3 columns and rows 2 to 4 give indices 6 up to, but not
                        // including, 15, capped at the preview count.
                        int startIndex = startRowIndex * PartInfo.ColumnsPerSheet;
                        int endIndex = Math.Min((endRowIndex + 1) * PartInfo.ColumnsPerSheet, this._labelPreviews.Count);
                        // Continuous labels differ in size, so no row range is assumed and every
                        // template index is tested.
                        if (PartInfo.IsContinuous)
                        {
                            startIndex = 0;
                            endIndex = this._designLabelPreviews.Count;
                        }

                        // Because of this intersection test the row range is only a bound: a range
                        // that is too wide costs time but never adds labels that aren't visible.
                        for (int i = startIndex; i < endIndex; i++)
                        {
                            Point locationOfLabel = this.CalcLabelOffset(i);

                            Rect rectLabel = new Rect(locationOfLabel, labelSize);

                            if (logicalViewport.IntersectsWith(rectLabel))
                            {
                                listVisibleLabelIndices.Add(i);
                            }
                        }
                    }
                    else
                    {
                        // Vertical output stacks rows down Y, so the row range comes from the
                        // viewport's top and bottom divided by the label height.
                        int startRowIndex = Math.Max(Convert.ToInt32(Math.Floor(logicalViewport.Top / virtualSize)), 0);
                        int endRowIndex = 10000 / PartInfo.RowsPerSheet;
                        if (!Double.IsInfinity(logicalViewport.Bottom))
                        {
                            endRowIndex = Convert.ToInt32(Math.Ceiling((logicalViewport.Bottom + this.VerticalOffset) / virtualSize)) - 1;
                        }

                        int startIndex = startRowIndex * PartInfo.RowsPerSheet;
                        int endIndex = Math.Min(((endRowIndex + 1) * PartInfo.ColumnsPerSheet), this._labelPreviews.Count);
                        if (PartInfo.IsContinuous)
                        {
                            startIndex = 0;
                            endIndex = this._designLabelPreviews.Count;
                        }

                        for (int i = startIndex; i < endIndex; i++)
                        {
                            Point locationOfLabel = this.CalcLabelOffset(i);

                            Rect rectLabel = new Rect(locationOfLabel, labelSize);

                            if (logicalViewport.IntersectsWith(rectLabel))
                            {
                                listVisibleLabelIndices.Add(i);
                            }
                        }
                    }
                }
            }
            return listVisibleLabelIndices;
        }

        /// <summary>
        /// Creates a container for each visible index in order and returns the previews found for
        /// them. MeasureOverride depends only on the side effect of children being added.
        /// </summary>
        private IEnumerable<PrintLabelPreview> RealizeLabels(List<int> visibleLabelIndices)
        {
            List<PrintLabelPreview> realizedLabelPreviews = new List<PrintLabelPreview>();

            var itemsControl = ItemsControl.GetItemsOwner(this);

            if (visibleLabelIndices.Count > 0)
            {
                foreach (int index in visibleLabelIndices)
                {
                    PrintLabelPreview labelPreview = this.RealizeLabelPreview(itemsControl, index);
                    if (labelPreview != null)
                    {
                        realizedLabelPreviews.Add(labelPreview);
                    }
                }
            }

            return realizedLabelPreviews;
        }
      
        /// <summary>
        /// Makes sure the owner's Items has a slot at labelIndex and fills that slot from
        /// _labelPreviews if it is empty. It then asks the generator for the container at that
        /// position and inserts it into the panel's children at the matching place.
        /// </summary>
        private PrintLabelPreview RealizeLabelPreview(ItemsControl itemsControl, int labelIndex)
        {
            PrintLabelPreview labelPreview = null;
            var realizedChildren = this.InternalChildren;
            var itemGenerator = this.ItemContainerGenerator;

            // Any controls to reuse
            object dummyObj = new object();
            // Pads Items with null entries up to the index: each pad adds a placeholder object and
            // then overwrites it with null. For example, with 2 items and index 4, slots 2, 3 and
            // 4 are added as null.
            while (labelIndex >= itemsControl.Items.Count)
            {
                itemsControl.Items.Add(dummyObj);
                itemsControl.Items[itemsControl.Items.Count - 1] = null;
            }

            // Only a null slot is filled, so an item already placed at this index is kept; an
            // index beyond the preview list stays null.
            if (labelIndex < itemsControl.Items.Count &&
                itemsControl.Items[labelIndex] == null && this._labelPreviews.Count > labelIndex)
                itemsControl.Items[labelIndex] = this._labelPreviews[labelIndex];

            labelPreview = itemsControl.Items[labelIndex] as PrintLabelPreview;

            // Create the new item based off the the generator position for the item
            // This allows the generator to handle recycling for us
            // Make sure we handle the case where this is a newly added child as well
            GeneratorPosition sectionPosition = itemGenerator.GeneratorPositionFromIndex(labelIndex);
            // Offset 0 means the item at Index already has a container. Otherwise Index is the
            // realized item before it, so the new child goes one place after that.
            int sectionChildrenIndex = (sectionPosition.Offset == 0) ? sectionPosition.Index : sectionPosition.Index + 1;

            // Passing true lets GenerateNext start at an item whose container already exists.
            using (itemGenerator.StartAt(sectionPosition, GeneratorDirection.Forward, true))
            {
                bool recycle;
                var newChild = itemGenerator.GenerateNext(out recycle) as UIElement;
                if (newChild != null)
                {
                    // GenerateNext sets this out flag to true for a container it has just created;
                    // that container must be added to the children at the computed index before it
                    // is prepared.
                    if (recycle)
                    {
                        if (sectionChildrenIndex >= realizedChildren.Count)
                        {
                            this.AddInternalChild(newChild);
                        }
                        else
                        {
                            this.InsertInternalChild(sectionChildrenIndex, newChild);
                        }
                        itemGenerator.PrepareItemContainer(newChild);
                    }
                    else
                    {
                        // The item was realized but already exist in the visual tree
                        // (Don't need to re-add to visual tree)
                        itemGenerator.PrepareItemContainer(newChild);
                    }
                }
            }

            return labelPreview;
        }

        /// <summary>
        /// Computes the top-left corner of a label. The row is index / ColumnsPerSheet and the
        /// column is index % ColumnsPerSheet; the position is built in dots from margins, label
        /// size and gaps, multiplied by the zoom ratio and shifted by the scroll offset. Horizontal
        /// output advances rows along X by the label Height and columns along Y by the label Width.
        /// </summary>
        public Point CalcLabelOffset(int index)
        {
            // A ColumnsPerSheet of 0 throws DivideByZeroException here.
            int row = index / this.PartInfo.ColumnsPerSheet;
            int column = index % this.PartInfo.ColumnsPerSheet;

            double x = 0.0;
            double y = 0.0;

            double scaleRatio = GetScaleRatio();

            if (PartInfo.OutputOrientation == LabelOutputOrientation.Horizontal)
            {
                if (PartInfo.IsContinuous)
                {
                    // Continuous labels are placed end to end by summing the widths of all earlier
                    // template previews, so the index must be below the template count.
                    for (int i = 0; i < index; i++)
                    {
                        x = x + this._designLabelPreviews[i].LabelSize.Width;
                    }
                }
                else
                {
                    x += row * this.PartInfo.Height.PartDimensionInInches().InchesToDots();
                }

                y = column * this.PartInfo.Width.PartDimensionInInches().InchesToDots();

                x += + (this.PartInfo.MarginLeft.PartDimensionInInches().InchesToDots());

                y += this.PartInfo.MarginTop.PartDimensionInInches().InchesToDots();

                //apply gap isntance
                x += this.PartInfo.GapHorizontal.PartDimensionInInches().InchesToDots() * (row);
                y += this.PartInfo.GapVertical.PartDimensionInInches().InchesToDots() * (column);
            }
            else //for vertical
            {
                // Example: 2 columns and index 5 give row 2, column 1, so x = width + left margin
                // + one horizontal gap and y = 2 × height + top margin + two vertical gaps, all in
                // dots before scaling.
                x = column * this.PartInfo.Width.PartDimensionInInches().InchesToDots();
                if (PartInfo.IsContinuous)
                {
                    for (int i = 0; i < index; i++)
                    {
                        y = y + this._designLabelPreviews[i].LabelSize.Height;
                    }
                }
                else
                {
                    y += row * this.PartInfo.Height.PartDimensionInInches().InchesToDots();
                } 

                x += this.PartInfo.MarginLeft.PartDimensionInInches().InchesToDots();

                y += this.PartInfo.MarginTop.PartDimensionInInches().InchesToDots();

                x += this.PartInfo.GapHorizontal.PartDimensionInInches().InchesToDots() * (column);
                y += this.PartInfo.GapVertical.PartDimensionInInches().InchesToDots() * (row);
            }

            // Scaling and subtracting the offset put the position in the same zoomed, scrolled
            // space as the viewport tested in GenerateListOfVisibleLabels.
            Point finalOffset = new Point((x * scaleRatio) - this._offset.X, (y * scaleRatio) - this._offset.Y);

            return finalOffset;
        }

        /// <summary>
        /// Takes the available size as the viewport, recomputes the zoomed extent, and brings the
        /// offset back into [0, extent − viewport] on each axis, keeping the transform in step. The
        /// ScrollViewer is notified only when something is marked as changed. The branch for
        /// content no larger than the viewport marks a change on every call. Nothing happens
        /// without a design.
        /// </summary>
        private void UpdateScrollInfo(Size availableSize)
        {
            if (this.CurrentDesign != null)
            {
                bool invalidateScrollInfo = (false); //false as changes are not made to scroll info yet

                double scaleRatio = GetScaleRatio();

                Size newViewport = new Size(availableSize.Width, availableSize.Height);
                if (newViewport != this._viewport)
                {
                    this._viewport = newViewport;
                    invalidateScrollInfo = true;
                }

                Size newExtent = CalculateExtent();
                // CalculateExtent returns unzoomed dots; for example, 1600 wide at zoom 50 becomes
                // 800.
                newExtent = new Size(newExtent.Width * scaleRatio, newExtent.Height * scaleRatio);
                if (newExtent != this._extent)
                {
                    this._extent = newExtent;
                    invalidateScrollInfo = true;
                }

                if (this._offset.X < 0 || this._viewport.Width >= this._extent.Width)
                {
                    this._offset.X = 0;
                    this._scrollTransform.X = -this._offset.X;
                    invalidateScrollInfo = true;
                }
                else
                {
                    if (this._offset.X + this._viewport.Width >= this._extent.Width)
                    {
                        this._offset.X = this._extent.Width - this._viewport.Width;
                        this._scrollTransform.X = -this._offset.X;
                        invalidateScrollInfo = true;
                    }
                }
                if (this._offset.Y < 0 || this._viewport.Height >= this._extent.Height)
                {
                    this._offset.Y = 0;
                    this._scrollTransform.Y = -this._offset.Y;
                    invalidateScrollInfo = true;
                }
                else
                {
                    if (this._offset.Y + this._viewport.Height >= this._extent.Height)
                    {
                        this._offset.Y = this._extent.Height - this._viewport.Height;
                        this._scrollTransform.Y = -this._offset.Y;
                        invalidateScrollInfo = true;
                    }
                }

                if (invalidateScrollInfo && this.ScrollOwner != null)
                {
                    this.ScrollOwner.InvalidateScrollInfo();
                }
            }
        }

        /// <summary>
        /// Unzoomed size in dots of the sheet that holds every laid-out preview, with rows =
        /// ceiling(count / columns). Each axis adds the label sizes, both margins and the gaps
        /// between labels, with axes swapped for horizontal output as in CalcLabelOffset. For
        /// example, vertical output with 5 previews and 2 columns has 3 rows, so height = 3 × label
        /// height + 2 × top margin + 2 vertical gaps. Returns an empty size when there are no
        /// previews.
        /// </summary>
        private Size CalculateExtent()
        {
            if (this._labelPreviews.Count > 0)
            {
                int columns = PartInfo.ColumnsPerSheet;
                double rows = Math.Ceiling((double)this._labelPreviews.Count / (double)columns);
                // A ColumnsPerSheet of 0 makes the division infinite, which is treated as zero
                // rows.
                if (double.IsInfinity(rows))
                {
                    rows = 0;
                }

                double totalwidth = 0;
                double totalheight = 0;

                if (PartInfo.OutputOrientation == LabelOutputOrientation.Horizontal)
                {
                    // Continuous output sums every template width instead of multiplying by the
                    // row count.
                    if (PartInfo.IsContinuous)
                    {
                        foreach (var labelPreview in _designLabelPreviews)
                        {
                            totalwidth = totalwidth + labelPreview.LabelSize.Width;
                        }
                    }
                    else
                    {
                        totalwidth = totalwidth + this.PartInfo.Height.PartDimensionInInches().InchesToDots() * rows;
                    }

                    totalwidth = totalwidth + this.PartInfo.MarginLeft.PartDimensionInInches().InchesToDots() * 2;
                    totalwidth += this.PartInfo.GapHorizontal.PartDimensionInInches().InchesToDots() * (rows - 1);

                    totalheight = this.PartInfo.Width.PartDimensionInInches().InchesToDots() * columns;
                    totalheight += this.PartInfo.MarginTop.PartDimensionInInches().InchesToDots() * 2;
                    totalheight += this.PartInfo.GapVertical.PartDimensionInInches().InchesToDots() * (columns - 1);
                }
                else //for vertical
                {
                    totalwidth = this.PartInfo.Width.PartDimensionInInches().InchesToDots() * columns;
                    totalwidth += this.PartInfo.MarginLeft.PartDimensionInInches().InchesToDots() * 2;
                    totalwidth += this.PartInfo.GapHorizontal.PartDimensionInInches().InchesToDots() * (columns - 1);
                   
                    if (PartInfo.IsContinuous)
                    {
                        foreach (var labelPreview in _designLabelPreviews)
                        {
                            totalheight = totalheight + labelPreview.LabelSize.Height;
                        }
                    }
                    else
                    {
                        totalheight = totalheight + this.PartInfo.Height.PartDimensionInInches().InchesToDots() * rows;
                    }

                    totalheight += this.PartInfo.MarginTop.PartDimensionInInches().InchesToDots() * 2;
                    totalheight += this.PartInfo.GapVertical.PartDimensionInInches().InchesToDots() * (rows - 1);
                }

                Size extent = new Size(totalwidth, totalheight);
                return extent;
            }
            else
            {
                return new Size();
            }
        }

        /// <summary>
        /// Runs the same calculation as CalculateExtent and returns the unzoomed extent in dots to
        /// callers outside the panel.
        /// </summary>
        public Size CalculateExtentForNewControl()
        {
            if (this._labelPreviews.Count > 0)
            {
                int columns = PartInfo.ColumnsPerSheet;
                double rows = Math.Ceiling((double)this._labelPreviews.Count / (double)columns);
                if (double.IsInfinity(rows))
                {
                    rows = 0;
                }

                double totalwidth = 0;
                double totalheight = 0;

                if (PartInfo.OutputOrientation == LabelOutputOrientation.Horizontal)
                {
                    if (PartInfo.IsContinuous)
                    {
                        foreach (var labelPreview in _designLabelPreviews)
                        {
                            totalwidth = totalwidth + labelPreview.LabelSize.Width;
                        }
                    }
                    else
                    {
                        totalwidth = totalwidth + this.PartInfo.Height.PartDimensionInInches().InchesToDots() * rows;
                    }

                    totalwidth = totalwidth + this.PartInfo.MarginLeft.PartDimensionInInches().InchesToDots() * 2;
                    totalwidth += this.PartInfo.GapHorizontal.PartDimensionInInches().InchesToDots() * (rows - 1);

                    totalheight = this.PartInfo.Width.PartDimensionInInches().InchesToDots() * columns;
                    totalheight += this.PartInfo.MarginTop.PartDimensionInInches().InchesToDots() * 2;
                    totalheight += this.PartInfo.GapVertical.PartDimensionInInches().InchesToDots() * (columns - 1);
                }
                else //for vertical
                {
                    totalwidth = this.PartInfo.Width.PartDimensionInInches().InchesToDots() * columns;
                    totalwidth += this.PartInfo.MarginLeft.PartDimensionInInches().InchesToDots() * 2;
                    totalwidth += this.PartInfo.GapHorizontal.PartDimensionInInches().InchesToDots() * (columns - 1);

                    if (PartInfo.IsContinuous)
                    {
                        foreach (var labelPreview in _designLabelPreviews)
                        {
                            totalheight = totalheight + labelPreview.LabelSize.Height;
                        }
                    }
                    else
                    {
                        totalheight = totalheight + this.PartInfo.Height.PartDimensionInInches().InchesToDots() * rows;
                    }

                    totalheight += this.PartInfo.MarginTop.PartDimensionInInches().InchesToDots() * 2;
                    totalheight += this.PartInfo.GapVertical.PartDimensionInInches().InchesToDots() * (rows - 1);
                }

                Size extent = new Size(totalwidth, totalheight);
                return extent;
            }
            else
            {
                return new Size();
            }
        }

        /// <summary>
        /// Turns the zoom percentage into a multiplier: 100 gives 1.0 and 250 gives 2.5.
        /// </summary>
        private double GetScaleRatio()
        {
            double scaleRatio = this.NewLabelPreviewZoomFactor / 100.0;
            return scaleRatio;
        }

        /// <summary>
        /// Both invalidations are needed: measure recomputes the extent and visible labels at the
        /// new zoom, and the visual invalidation makes OnRender repaint the extent background.
        /// </summary>
        private void NewLabelPreviewControl_ZoomFactorChanged(object sender, EditorPropertyChangedEventArgs e)
        {
            this.InvalidateMeasure();
            this.InvalidateVisual();
        }

        /// <summary>
        /// Writes each item's generator position to the console, showing how item indices map to
        /// realized containers.
        /// </summary>
        private void DumpGeneratorContent()
        {
            IItemContainerGenerator generator = this.ItemContainerGenerator;
            ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);

            Console.WriteLine("Generator positions: ");
            for (int itemIndex = 0; itemIndex < itemsControl.Items.Count; itemIndex++)
            {
                GeneratorPosition searchPos = generator.GeneratorPositionFromIndex(itemIndex);
                Console.WriteLine("Item index=" + itemIndex + ", Generator position: index=" + searchPos.Index + ", offset =" + searchPos.Offset);
            }

            Console.WriteLine();
        }
    }
}
