/*
 * Shows every label position of a label part's sheet as a scaled preview, outlines the sheet zone
 * being edited, and scrolls itself. Each measure pass rebuilds the previews from LabelPart and
 * recomputes the extent, clamping the scroll offset to it. Each arrange pass places every preview
 * at a grid position scaled by the zoom factor. OnRender draws red outlines around margins, gaps,
 * labels or the liner, using the same grid positions. Scrolling moves the whole panel, outlines
 * included, through one shared TranslateTransform. A change of zoom raises ZoomFactorChanged,
 * which remeasures and redraws.
 */
namespace TORVOVO.ManageParts.App
{
	using PrintEngine.Common.Framework.Extensions;
	using PrintEngine.LabelEditor;
	using PrintEngine.LabelPartsDB;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Media;

	/// <summary>
	/// Surface for holding the label preview UIElements of a part.
	/// Lays out the label previews and sets their placement based on zoom.
	/// Also calculates extents and provides scrolling, because the label previews are nested inside this panel and not in a ScrollViewer.
	/// </summary>
	public class PartEditorPreviewSurface : Panel, IScrollInfo
	{
		/// <summary>
		/// The default zoom percent
		/// </summary>
		private const int DEFAULT_ZOOM = 100;

		/// <summary>
		/// The label previews for preview window
		/// </summary>
		private List<PartEditorLabelPreview> _labelPreviews;

		/// <summary>
		/// Set by the owning ScrollViewer through IScrollInfo; told to refresh its scroll bars
		/// whenever the offset, extent or viewport changes.
		/// </summary>
		private ScrollViewer _scrollOwner = null;
		private bool _canScrollHorizontal = false;
		private bool _canScrollVertical = false;
		/// <summary>
		/// Scaled size of the whole sheet, from CalculateExtent; the offset is clamped against it.
		/// </summary>
		private Size _extent;
		/// <summary>
		/// Size last offered to MeasureOverride, used as the visible area for clamping and for page
		/// steps.
		/// </summary>
		private Size _viewport;
		/// <summary>
		/// Current scroll position; the transform below always holds its negation.
		/// </summary>
		private Point _offset;
		/// <summary>
		/// Assigned as this panel's RenderTransform, so shifting it scrolls both the previews and
		/// the outlines drawn in OnRender.
		/// </summary>
		private TranslateTransform _scrollTransform = null;
		private static Brush EditingOutlineBrushColor = Brushes.Red;
		/// <summary>
		/// Shared by every instance. All outline sizes are inset by this pen's thickness of 4 so
		/// the stroke, which is centred on the rectangle edge, stays within the zone.
		/// </summary>
		private static Pen EditingOutlinePen = new Pen(EditingOutlineBrushColor, 4);
		private LabelPartInfo _labelPart;

		/// <summary>
		/// Event for when the zoom factor has changed
		/// </summary>
		public event EventHandler<EditorPropertyChangedEventArgs> ZoomFactorChanged;
		
		/// <summary>
		/// Must be set before the first measure pass outside design mode, since layout and drawing
		/// read its sheet dimensions without a null check.
		/// </summary>
		public LabelPartInfo LabelPart
		{
			get
			{
				return _labelPart;
			}

			set
			{
				_labelPart = value;
			}
		}

		/// <summary>
		/// Chooses the outline OnRender draws; setting it does not itself request a redraw.
		/// </summary>
		public EditingPartType PartZoneToHighlight { get; set; }
		/// <summary>
		/// Handed to each preview created in MeasureOverride, so a new value takes effect on the
		/// next measure pass.
		/// </summary>
		public Guid? SelectedZoneId { get; set; }

		/// <summary>
		/// Gets or sets the zoom factor
		/// </summary>
		public static readonly DependencyProperty ZoomFactorProperty = DependencyProperty.Register("ZoomFactor", typeof(int), typeof(PartEditorPreviewSurface), new PropertyMetadata(DEFAULT_ZOOM, OnZoomFactorChanged));
		/// <summary>
		/// Zoom in percent; 150 gives a scale ratio of 1.5 for all positions, sizes and the extent.
		/// Values outside the minimum and maximum make the change callback throw.
		/// </summary>
		public int PrintPreviewZoomFactor
		{
			get
			{
				return (int)GetValue(ZoomFactorProperty);
			}

			set
			{
				SetValue(ZoomFactorProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the minimum zoom factor
		/// </summary>
		public static readonly DependencyProperty MinimumZoomFactorProperty = DependencyProperty.Register("MinimumZoomFactor", typeof(int), typeof(PartEditorPreviewSurface), new PropertyMetadata(10, MinimumZoomFactorChanged));
		/// <summary>
		/// Lower bound checked when the zoom changes; must stay above 0 and not exceed the maximum.
		/// The current zoom is not rechecked when this changes.
		/// </summary>
		public int MinimumZoomFactor
		{
			get
			{
				return (int)GetValue(MinimumZoomFactorProperty);
			}

			set
			{
				SetValue(MinimumZoomFactorProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the maximum zoom factor
		/// </summary>
		public static readonly DependencyProperty MaximumZoomFactorProperty = DependencyProperty.Register("MaximumZoomFactor", typeof(int), typeof(PartEditorPreviewSurface), new PropertyMetadata(800, MaximumZoomFactorChanged));
		/// <summary>
		/// Upper bound checked when the zoom changes. To move both bounds upward, set the maximum
		/// first, or the minimum's check against the old maximum throws.
		/// </summary>
		public int MaximumZoomFactor
		{
			get
			{
				return (int)GetValue(MaximumZoomFactorProperty);
			}

			set
			{
				SetValue(MaximumZoomFactorProperty, value);
			}
		}

		public double VerticalOffset
		{
			get
			{
				return _offset.Y;
			}
		}

		public double HorizontalOffset
		{
			get
			{
				return _offset.X;
			}
		}

		public double ViewportHeight
		{
			get
			{
				return _viewport.Height;
			}
		}

		public double ViewportWidth
		{
			get
			{
				return _viewport.Width;
			}
		}

		public bool CanHorizontallyScroll
		{
			get
			{
				return _canScrollHorizontal;
			}

			set
			{
				_canScrollHorizontal = value;
			}
		}

		public bool CanVerticallyScroll
		{
			get
			{
				return _canScrollVertical;
			}

			set
			{
				_canScrollVertical = value;
			}
		}

		public double ExtentHeight
		{
			get
			{
				return _extent.Height;
			}
		}

		public double ExtentWidth
		{
			get
			{
				return _extent.Width;
			}
		}

		public ScrollViewer ScrollOwner
		{
			get
			{
				return _scrollOwner;
			}

			set
			{
				_scrollOwner = value;
			}
		}

		static PartEditorPreviewSurface()
		{

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PartEditorPreviewSurface" /> class.
		/// </summary>
		public PartEditorPreviewSurface()
		{
			_labelPreviews = new List<PartEditorLabelPreview>();
			this._viewport = new Size(0, 0);
			this._extent = new Size(0, 0);

			// Lets any zoom change, including through binding, remeasure and redraw the surface.
			this.ZoomFactorChanged += PreviewControl_ZoomFactorChanged;
			_scrollTransform = new TranslateTransform();
			this.RenderTransform = _scrollTransform;
		}

		
		#region Layout Methods
		protected override Size MeasureOverride(Size availableSize)
		{
			// Skips layout in the designer, where LabelPart is not set.
			if (DesignerProperties.GetIsInDesignMode(this))
			{
				return new Size(0, 0);
			}
			// All previews are recreated on every measure pass, so a scroll or zoom change that
			// invalidates measure also rebuilds them with the current LabelPart and
			// SelectedZoneId.
			this.Children.Clear();
			// One preview per label position; 3 rows by 2 columns gives 6 children.
			var labelsInPage = this.LabelPart.RowsPerSheet * this.LabelPart.ColumnsPerSheet;
			for (int i = 0; i < labelsInPage; i++)
			{
				var labelPreview = new PartEditorLabelPreview() { PartToPreview = this.LabelPart, SelectedZoneId = SelectedZoneId };
				labelPreview.Measure(availableSize);
				this.Children.Add(labelPreview);
			}
			// Must run after the children are added, because CalculateExtent reads the child
			// count.
			UpdateScrollInfo(availableSize);

			// The desired size comes from the base panel; the sheet size reaches the ScrollViewer
			// through the extent instead.
			return base.MeasureOverride(availableSize);
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			// Each child is arranged at its unscaled size in dots and then scaled through its
			// RenderTransform about its top-left corner, while its position from CalcLabelOffset
			// is already scaled.
			double scaleRatio = GetScaleRatio();

			for (int index = 0; index < this.InternalChildren.Count; index++)
			{
				var previewControl = this.Children[index] as PartEditorLabelPreview;
				if (previewControl != null)
				{
					var point = CalcLabelOffset(index);
					previewControl.RenderTransform = new ScaleTransform(scaleRatio, scaleRatio);
					if (this.LabelPart.OutputOrientation == LabelOutputOrientation.Portrait)
					{
						// Portrait uses the part's width by height; landscape swaps them.
						previewControl.Arrange(new Rect(point, new Size(this.LabelPart.Width.PartDimensionInInches().InchesToDots(), this.LabelPart.Height.PartDimensionInInches().InchesToDots())));
					}
					else
					{
						previewControl.Arrange(new Rect(point, new Size(this.LabelPart.Height.PartDimensionInInches().InchesToDots(), this.LabelPart.Width.PartDimensionInInches().InchesToDots())));
					}
				}
			}
			return base.ArrangeOverride(finalSize);
		}

		protected override void OnRender(DrawingContext dc)
		{
			base.OnRender(dc);
			// Only one zone is outlined at a time; Width and Length both outline every label.
			switch (PartZoneToHighlight)
			{
				case EditingPartType.None:
				default:
					return;
				case EditingPartType.HorizontalGaps:
					DrawHorizontalGapsOutline(dc);
					break;
				case EditingPartType.VerticalGaps:
					DrawVerticalGapsOutline(dc);
					break;
				case EditingPartType.LeftMargin:
					DrawLeftMarginOutline(dc);
					break;
				case EditingPartType.TopMargin:
					DrawTopMarginOutline(dc);
					break;
				case EditingPartType.Width:
				case EditingPartType.Length:
					DrawPartOutline(dc);
					break;
				case EditingPartType.LinerWidth:
					DrawLinerWidthOutline(dc); 
					break;
			}
		}

		/// <summary>
		/// Outlines each label at its scaled size, swapping the sides in landscape. It reads
		/// LabelSize from each child as a PartEditorLabelPreview.
		/// </summary>
		private void DrawPartOutline(DrawingContext drawingContext)
		{
			int childNumber = 0;
			double scaleRatio = GetScaleRatio();
			foreach (UIElement control in Children)
			{
				PartEditorLabelPreview preview = control as PartEditorLabelPreview;
				Point startOffset = CalcLabelOffset(childNumber);
				Size partSize = new Size(preview.LabelSize.Width * scaleRatio, preview.LabelSize.Height * scaleRatio);
				if (LabelPart.OutputOrientation == LabelOutputOrientation.Landscape)
				{
					partSize = new Size(preview.LabelSize.Height * scaleRatio, preview.LabelSize.Width * scaleRatio);
				}
				Rect partRectangle = new Rect(startOffset, partSize);
				drawingContext.DrawRectangle(Brushes.Transparent, EditingOutlinePen, partRectangle);
				childNumber++;
			}
		}

		private void DrawLeftMarginOutline(DrawingContext drawingContext)
		{
			// Children divided by columns gives the number of rows; a zero column count yields no
			// outlines.
			int columnCount = this.LabelPart.ColumnsPerSheet>0? this.Children.Count / this.LabelPart.ColumnsPerSheet:0;
			double scaleRatio = GetScaleRatio();
			for (int i = 0;i< columnCount;i++)
			{
				// First label of each row; with 3 columns, rows start at children 0, 3, 6.
				int childNumber = i * this.LabelPart.ColumnsPerSheet;
				Point startOffset = CalcLabelOffset(childNumber);
				double height, width;
				if (LabelPart.OutputOrientation == LabelOutputOrientation.Portrait)
				{
					// Steps back from the label by the left margin, then insets by half the pen so
					// the stroke stays inside the margin strip, which runs the label's height.
					startOffset.X = startOffset.X - LabelPart.MarginLeft.PartDimensionInInches().InchesToDots() * scaleRatio + EditingOutlinePen.Thickness / 2;
					startOffset.Y = startOffset.Y + EditingOutlinePen.Thickness / 2;
					width = LabelPart.MarginLeft.PartDimensionInInches().InchesToDots() * scaleRatio - EditingOutlinePen.Thickness;
					height = LabelPart.Height.PartDimensionInInches().InchesToDots() * scaleRatio - EditingOutlinePen.Thickness;
				}
				else
				{
					startOffset.X = startOffset.X + EditingOutlinePen.Thickness / 2;
					// In landscape, rows run along the x axis, so the left margin lies above the
					// first label of each row.
					startOffset.Y = startOffset.Y - LabelPart.MarginLeft.PartDimensionInInches().InchesToDots() * scaleRatio + EditingOutlinePen.Thickness / 2;
					height = LabelPart.MarginLeft.PartDimensionInInches().InchesToDots() * scaleRatio - EditingOutlinePen.Thickness;
					width = LabelPart.Height.PartDimensionInInches().InchesToDots() * scaleRatio - EditingOutlinePen.Thickness;
				}
				// A margin thinner than the pen gives a negative size, which is replaced by 1.
				Size partSize = CreateValidSize(width, height);
				Rect partRectangle = new Rect(startOffset, partSize);
				drawingContext.DrawRectangle(Brushes.Transparent, EditingOutlinePen, partRectangle);
			}
		}

		private void DrawTopMarginOutline(DrawingContext drawingContext)
		{
			// Children divided by rows gives the number of columns, so the loop visits the first
			// row, children 0 to columns minus 1.
			int rowCount = this.LabelPart.RowsPerSheet>0? this.Children.Count/ this.LabelPart.RowsPerSheet: 0;
			double scaleRatio = GetScaleRatio();
			for (int i = 0; i < rowCount; i++)
			{
				int childNumber = i ;
				Point startOffset = CalcLabelOffset(childNumber);
				double height, width;
				if (LabelPart.OutputOrientation == LabelOutputOrientation.Portrait)
				{
					startOffset.X = startOffset.X + EditingOutlinePen.Thickness / 2;
					// Steps up from the label by the top margin, insetting by half the pen; the
					// strip spans the label's width.
					startOffset.Y = startOffset.Y - LabelPart.MarginTop.PartDimensionInInches().InchesToDots() * scaleRatio + EditingOutlinePen.Thickness / 2;
					height = LabelPart.MarginTop.PartDimensionInInches().InchesToDots() * scaleRatio - EditingOutlinePen.Thickness;
					width = LabelPart.Width.PartDimensionInInches().InchesToDots() * scaleRatio - EditingOutlinePen.Thickness;
				}
				else
				{
					// In landscape, the top margin lies to the left of the first row's labels.
					startOffset.X = startOffset.X - LabelPart.MarginTop.PartDimensionInInches().InchesToDots() * scaleRatio + EditingOutlinePen.Thickness / 2;
					startOffset.Y = startOffset.Y + EditingOutlinePen.Thickness / 2;
					width = LabelPart.MarginTop.PartDimensionInInches().InchesToDots() * scaleRatio - EditingOutlinePen.Thickness;
					height = LabelPart.Width.PartDimensionInInches().InchesToDots() * scaleRatio - EditingOutlinePen.Thickness;
				}
				Size partSize = CreateValidSize(width, height);
				Rect partRectangle = new Rect(startOffset, partSize);
				drawingContext.DrawRectangle(Brushes.Transparent, EditingOutlinePen, partRectangle);
			}
		}

		private void DrawHorizontalGapsOutline(DrawingContext drawingContext)
		{
			int childCount = this.Children.Count;
			double scaleRatio = GetScaleRatio();
			for (int i = 0; i < childCount; i++)
			{
				// Skips the last label of each row, which has no gap to its right; with 3 columns,
				// indices 2, 5, 8 are skipped.
				if ((i + 1) % this.LabelPart.ColumnsPerSheet > 0)
				{
					Point startOffset = CalcLabelOffset(i);
					if (LabelPart.OutputOrientation == LabelOutputOrientation.Portrait)
					{
						// The gap starts at the label's right edge; in landscape, at its bottom
						// edge.
						startOffset.X = startOffset.X + LabelPart.Width.PartDimensionInInches().InchesToDots() * scaleRatio + EditingOutlinePen.Thickness / 2;
						startOffset.Y = startOffset.Y + EditingOutlinePen.Thickness / 2;
					}
					else
					{
						startOffset.X = startOffset.X + EditingOutlinePen.Thickness / 2;
						startOffset.Y = startOffset.Y + LabelPart.Width.PartDimensionInInches().InchesToDots() * scaleRatio + EditingOutlinePen.Thickness / 2;
					}
					double width = LabelPart.GapHorizontal.PartDimensionInInches().InchesToDots() * scaleRatio - EditingOutlinePen.Thickness;
					double height = LabelPart.Height.PartDimensionInInches().InchesToDots() * scaleRatio - EditingOutlinePen.Thickness;
					Size partSize = CreateValidSize(width, height);
					if (LabelPart.OutputOrientation == LabelOutputOrientation.Landscape)
					{
						// Landscape swaps the gap's sides to match the rotated grid.
						partSize = CreateValidSize(height, width);
					}
					Rect partRectangle = new Rect(startOffset, partSize);
					drawingContext.DrawRectangle(Brushes.Transparent, EditingOutlinePen, partRectangle);
				}
			}
		}

		private void DrawVerticalGapsOutline(DrawingContext drawingContext)
		{
			// Leaves out the last row, whose labels have no gap below; 2 rows by 3 columns gives
			// indices 0 to 2.
			int childCount = this.Children.Count - this.LabelPart.ColumnsPerSheet;
			double scaleRatio = GetScaleRatio();
			for (int i = 0; i < childCount; i++)
			{
				Point startOffset = CalcLabelOffset(i);
				if (LabelPart.OutputOrientation == LabelOutputOrientation.Portrait)
				{
					startOffset.X = startOffset.X + EditingOutlinePen.Thickness / 2;
					// The gap starts at the label's bottom edge; in landscape, at its right edge.
					startOffset.Y = startOffset.Y + LabelPart.Height.PartDimensionInInches().InchesToDots() * scaleRatio + EditingOutlinePen.Thickness / 2;
				}
				else
				{
					startOffset.X = startOffset.X + LabelPart.Height.PartDimensionInInches().InchesToDots() * scaleRatio + EditingOutlinePen.Thickness / 2;
					startOffset.Y = startOffset.Y + EditingOutlinePen.Thickness / 2;
					
				}
				double width = LabelPart.Width.PartDimensionInInches().InchesToDots() * scaleRatio - EditingOutlinePen.Thickness;
				double height = LabelPart.GapVertical.PartDimensionInInches().InchesToDots() * scaleRatio - EditingOutlinePen.Thickness;
				Size partSize = CreateValidSize(width, height);
				if (LabelPart.OutputOrientation == LabelOutputOrientation.Landscape)
				{
					partSize = CreateValidSize(height, width);
				}
				Rect partRectangle = new Rect(startOffset, partSize);
				drawingContext.DrawRectangle(Brushes.Transparent, EditingOutlinePen, partRectangle);
			}
		}

		/// <summary>
		/// Outlines the liner from the origin, one web width across and long enough for all rows.
		/// Example with 3 rows, height 100, vertical gap 10 and top margin 20 dots: 40 + 300 + 20 =
		/// 360, then scaled.
		/// </summary>
		private void DrawLinerWidthOutline(DrawingContext drawingContext)
		{
			double scaleRatio = GetScaleRatio();
			double width = LabelPart.WebWidth.PartDimensionInInches().InchesToDots() * scaleRatio;
			double height = 2 * LabelPart.MarginTop.PartDimensionInInches().InchesToDots() +
							LabelPart.Height.PartDimensionInInches().InchesToDots() * this.LabelPart.RowsPerSheet +
							LabelPart.GapVertical.PartDimensionInInches().InchesToDots() * (this.LabelPart.RowsPerSheet - 1);
			height *= scaleRatio;
			Point startOffset = new Point(0, 0);
			Size partSize = new Size(width, height);
			if (LabelPart.OutputOrientation == LabelOutputOrientation.Landscape)
			{
				partSize = new Size(height, width);
			}
			Rect partRectangle = new Rect(startOffset, partSize);
			drawingContext.DrawRectangle(Brushes.Transparent, EditingOutlinePen, partRectangle);
		}
		
		/// <summary>
		/// Returns the scaled top-left corner of label index in row-major order. Portrait example
		/// with 3 columns, index 5: row 1, column 2, so x = 2 * width + left margin + 2 *
		/// horizontal gap and y = height + top margin + vertical gap. Landscape swaps the axes. A
		/// zero column count makes the integer division throw.
		/// </summary>
		private Point CalcLabelOffset(int index)
		{
			var numberOflabelsPerRow = this.LabelPart.ColumnsPerSheet;
			var currentRow = index / numberOflabelsPerRow;
			var numberInRow = index % numberOflabelsPerRow;
			double xOffset = 0, yOffset = 0;
			double scaleRatio = GetScaleRatio();
			if (LabelPart.OutputOrientation == LabelOutputOrientation.Portrait)
			{
				xOffset = xOffset + (numberInRow * LabelPart.Width.PartDimensionInInches().InchesToDots());
				yOffset = currentRow * LabelPart.Height.PartDimensionInInches().InchesToDots();
				xOffset = xOffset + LabelPart.MarginLeft.PartDimensionInInches().InchesToDots();
				yOffset = yOffset + LabelPart.MarginTop.PartDimensionInInches().InchesToDots();

				xOffset = xOffset + LabelPart.GapHorizontal.PartDimensionInInches().InchesToDots() * numberInRow;
				yOffset = yOffset + LabelPart.GapVertical.PartDimensionInInches().InchesToDots() * currentRow;
			}
			else
			{
				xOffset = currentRow * LabelPart.Height.PartDimensionInInches().InchesToDots();
				yOffset = yOffset + (numberInRow * LabelPart.Width.PartDimensionInInches().InchesToDots());
				xOffset = xOffset + LabelPart.MarginTop.PartDimensionInInches().InchesToDots();
				yOffset = yOffset + LabelPart.MarginLeft.PartDimensionInInches().InchesToDots();

				xOffset = xOffset + LabelPart.GapVertical.PartDimensionInInches().InchesToDots() * currentRow;
				yOffset = yOffset + LabelPart.GapHorizontal.PartDimensionInInches().InchesToDots() * numberInRow;
			}
			return new Point(xOffset * scaleRatio, yOffset * scaleRatio);
		}

		private double GetScaleRatio()
		{
			// Divides by 100.0 so the ratio keeps its fraction; zoom 75 gives 0.75.
			return (PrintPreviewZoomFactor / 100.0);
		}

		/// <summary>
		/// Replaces any negative side with 1, since a WPF Size cannot have a negative width or
		/// height.
		/// </summary>
		private Size CreateValidSize(double width, double height)
		{
			if (width < 0)
			{
				width = 1;
			}
			if (height < 0)
			{
				height = 1;
			}
			return new Size(width, height);
		}

		private void UpdateScrollInfo(Size availableSize)
		{
			bool offsetChanged = false;
			double scaleRatio = GetScaleRatio();

			//Update viewport with screen size available
			var newViewport = new Size(availableSize.Width, availableSize.Height);
			// The viewport is whatever size the parent offers in measure.
			if (newViewport != _viewport)
			{
				_viewport = newViewport;
				offsetChanged = true;
			}

			var newExtent = CalculateExtent();
			if (newExtent != _extent)
			{
				_extent = newExtent;
				offsetChanged = true;
			}

			#region set horizontal offset, extent and viewport

			// Resets to 0 when the whole sheet fits or the offset is negative; otherwise pulls the
			// offset back so the viewport ends at the extent. Example: extent 1000, viewport 400,
			// offset 700 becomes 600, transform -600.
			if ((_offset.X < 0) || (_viewport.Width >= _extent.Width))
			{
				_offset.X = 0;
				_scrollTransform.X = -_offset.X;
				offsetChanged = true;
			}
			else if ((_offset.X + _viewport.Width) >= _extent.Width)
			{
				_offset.X = _extent.Width - _viewport.Width;
				_scrollTransform.X = -_offset.X;
				offsetChanged = true;
			}
			#endregion

			#region set vertical offset, extent and viewport

			if ((_offset.Y < 0) || (_viewport.Height >= _extent.Height))
			{
				_offset.Y = 0;
				_scrollTransform.Y = -_offset.Y;
				offsetChanged = true;
			}
			else if ((_offset.Y + _viewport.Height) >= _extent.Height)
			{
				_offset.Y = _extent.Height - _viewport.Height;
				_scrollTransform.Y = -_offset.Y;
				offsetChanged = true;
			}
			#endregion


			// The ScrollViewer is refreshed only when something changed and only once it has
			// attached itself.
			if (offsetChanged && this.ScrollOwner != null)
			{
				ScrollOwner.InvalidateScrollInfo();
			}
		}

		#endregion

		private Size CalculateExtent()
		{
			// With no children the extent is empty, so nothing scrolls.
			if (this.Children.Count > 0)
			{
				double scaleRatio = GetScaleRatio();
				int NumberOfColumnsPerPage = this.LabelPart.ColumnsPerSheet;
				// Rows are rounded up; 7 labels at 3 columns give 3 rows.
				double labelRowCount = Math.Ceiling(((double)(this.Children.Count) / NumberOfColumnsPerPage));
				// A zero column count makes the division infinite; the row count is then treated
				// as 0.
				if (double.IsInfinity(labelRowCount))
				{
					labelRowCount = 0;
				}
				// Each axis totals margins on both sides, the labels, and the gaps between them.
				// Example: 3 columns of width 100, left margin 20, horizontal gap 10 gives 300 +
				// 40 + 20 = 360 dots before scaling.
				double extentHeight = 0, extentWidth = 0;
				if (LabelPart.OutputOrientation == LabelOutputOrientation.Landscape)
				{
					extentHeight = extentHeight + LabelPart.Height.PartDimensionInInches().InchesToDots() * labelRowCount;
					extentWidth = LabelPart.Width.PartDimensionInInches().InchesToDots() * NumberOfColumnsPerPage;
					extentHeight = extentHeight + LabelPart.MarginTop.PartDimensionInInches().InchesToDots() * 2;
					extentWidth = extentWidth + LabelPart.MarginLeft.PartDimensionInInches().InchesToDots() * 2;

					extentHeight = extentHeight + LabelPart.GapVertical.PartDimensionInInches().InchesToDots() * (labelRowCount - 1);
					extentWidth = extentWidth + LabelPart.GapHorizontal.PartDimensionInInches().InchesToDots() * (NumberOfColumnsPerPage - 1);
				}
				else
				{
					extentHeight = LabelPart.Width.PartDimensionInInches().InchesToDots() * NumberOfColumnsPerPage;

					extentWidth = extentWidth + LabelPart.Height.PartDimensionInInches().InchesToDots() * labelRowCount;
					extentHeight = extentHeight + LabelPart.MarginLeft.PartDimensionInInches().InchesToDots() * 2;
					extentWidth = extentWidth + LabelPart.MarginTop.PartDimensionInInches().InchesToDots() * 2;

					extentHeight = extentHeight + LabelPart.GapHorizontal.PartDimensionInInches().InchesToDots() * (NumberOfColumnsPerPage - 1);
					extentWidth = extentWidth + LabelPart.GapVertical.PartDimensionInInches().InchesToDots() * (labelRowCount - 1);
				}

				return new Size(extentHeight * scaleRatio, extentWidth * scaleRatio);
				
			}
			else
			{
				return new Size();
			}
		}
		/// <summary>
		/// Rejects a zoom outside the current minimum and maximum by throwing, then raises
		/// ZoomFactorChanged, which the constructor's handler turns into a remeasure and redraw.
		/// </summary>
		private static void OnZoomFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			PartEditorPreviewSurface previewControl = d as PartEditorPreviewSurface;
			if (previewControl != null)
			{
				int newValue = (int)e.NewValue;
				if (newValue < previewControl.MinimumZoomFactor || newValue > previewControl.MaximumZoomFactor)
				{
					throw new InvalidOperationException("ZoomFactor value is out of range");
				}

				if (e.NewValue != e.OldValue)
				{
					if (previewControl.ZoomFactorChanged != null)
					{
						previewControl.ZoomFactorChanged(previewControl, new EditorPropertyChangedEventArgs(e));
					}
				}
			}
		}

		private static void MaximumZoomFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			PartEditorPreviewSurface previewControl = d as PartEditorPreviewSurface;
			if (previewControl != null)
			{
				int newValue = (int)e.NewValue;
				// Rejects a maximum of 0 or less, and one below the current minimum.
				if (newValue <= 0)
				{
					throw new InvalidOperationException("MaximumZoomFactor must be greater than 0");
				}

				if (newValue < previewControl.MinimumZoomFactor)
				{
					throw new InvalidOperationException("MaximumZoomFactor must be greater than or equal to MinimumZoomFactor");
				}
			}
		}

		private static void MinimumZoomFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			PartEditorPreviewSurface previewControl = d as PartEditorPreviewSurface;
			if (previewControl != null)
			{
				int newValue = (int)e.NewValue;
				// Rejects a minimum of 0 or less, and one above the current maximum.
				if (newValue <= 0)
				{
					throw new InvalidOperationException("MinimumZoomFactor must be greater than 0");
				}

				if (newValue > previewControl.MaximumZoomFactor)
				{
					throw new InvalidOperationException("MinimumZoomFactor must be less than or equal to MaximumZoomFactor");
				}
			}
		}

		private void PreviewControl_ZoomFactorChanged(object sender, EditorPropertyChangedEventArgs e)
		{
			// Remeasure rebuilds the previews and the extent at the new scale; the redraw
			// refreshes the outlines.
			this.InvalidateMeasure();
			this.InvalidateVisual();
		}
		
		public void LineDown()
		{
			// Line steps move 10 pixels; wheel steps move 50 vertically and 10 horizontally; page
			// steps move one viewport.
			SetVerticalOffset(VerticalOffset + 10);
		}

		public void LineLeft()
		{
			SetHorizontalOffset(this.HorizontalOffset - 10);
		}

		public void LineRight()
		{
			SetHorizontalOffset(HorizontalOffset + 10);
		}

		public void LineUp()
		{
			SetVerticalOffset(VerticalOffset - 10);
		}

		/// <summary>
		/// Returns the rectangle unchanged and does not scroll to bring the visual into view.
		/// </summary>
		public Rect MakeVisible(Visual visual, Rect rectangle)
		{
			return rectangle;
		}

		public void MouseWheelDown()
		{
			SetVerticalOffset(VerticalOffset + 50);
		}

		public void MouseWheelLeft()
		{
			SetHorizontalOffset(HorizontalOffset - 10);
		}

		public void MouseWheelRight()
		{
			SetHorizontalOffset(HorizontalOffset + 10);
		}

		public void MouseWheelUp()
		{
			SetVerticalOffset(VerticalOffset - 50);
		}

		public void PageDown()
		{
			SetVerticalOffset(this.VerticalOffset + _viewport.Height);
		}

		public void PageLeft()
		{
			SetHorizontalOffset(HorizontalOffset - _viewport.Width);
		}

		public void PageRight()
		{
			SetHorizontalOffset(HorizontalOffset + _viewport.Width);
		}

		public void PageUp()
		{
			SetVerticalOffset(VerticalOffset - _viewport.Height);
		}

		public void SetHorizontalOffset(double offset)
		{
			// Uses the same clamping as UpdateScrollInfo, so the offset stays between 0 and extent
			// minus viewport.
			if ((offset < 0) || (_viewport.Width >= _extent.Width))
			{
				offset = 0;
			}
			else if ((offset + _viewport.Width) >= _extent.Width)
			{
				offset = _extent.Width - _viewport.Width;
			}

			_offset.X = offset;

			if (_scrollOwner != null)
				_scrollOwner.InvalidateScrollInfo();

			// Negated because moving the view right means shifting the content left.
			_scrollTransform.X = -offset;

			// Force us to realize the correct children
			this.InvalidateMeasure();
			this.InvalidateVisual();
		}

		public void SetVerticalOffset(double offset)
		{
			// Uses the same vertical clamping as UpdateScrollInfo; with an extent of 800 and a
			// viewport of 500, any request of 300 or more becomes 300.
			if ((offset < 0) || (_viewport.Height >= _extent.Height))
			{
				offset = 0;
			}
			else if ((offset + _viewport.Height) >= _extent.Height)
			{
				offset = _extent.Height - _viewport.Height;
			}

			_offset.Y = offset;

			if (_scrollOwner != null)
				_scrollOwner.InvalidateScrollInfo();

			_scrollTransform.Y = -offset;

			// Force us to realize the correct children
			this.InvalidateMeasure();
			this.InvalidateVisual();
		}
	}
}
