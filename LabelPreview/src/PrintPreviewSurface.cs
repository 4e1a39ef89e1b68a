/*
 * Shows one page at a time from a label design, where each design region contributes as many
 * consecutive pages as it has printable labels. DisplayDesign stores the design, resets to the
 * first page and builds the page ranges that map a global page index to its region. CurrentRegion,
 * PageIndexInCurrentRegion and CurrentLabelContent are all recomputed from those ranges and
 * _pageIndex on every access. Measuring scales the label to fit the available space without
 * enlarging it, and OnRender draws the current label's entities at the same scale. Page navigation
 * only changes _pageIndex and triggers a refresh.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using PrintEngine.Common.Framework;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.LabelPartsDB;
using PrintEngine.PrinterServices.Caslon5;
using PrintEngine.UDF;
using IPrintDriverContext = PrintEngine.PrinterServices.Caslon5.IPrintDriverContext;
using PrintEngine.Printing;
using PrintEngine.Renderers;
using RendererFactory = PrintEngine.Renderers.RendererFactory;

namespace LabelPreview
{
	/// <summary>
	/// A control that renders a label design for viewing/preview.
	/// </summary>
	public class PrintPreviewSurface : BasePreviewSurface
	{
		private Design _design;
		/// <summary>
		/// Zero-based index across all regions' pages, not within one region.
		/// </summary>
		private int _pageIndex;

		/// <summary>
		/// Maps one region to an inclusive span of global page indexes; for example, Start 3 and
		/// End 4 gives PagesCount 2.
		/// </summary>
		public class PageRange
		{
			public Region Region { get; private set; }
			public int StartPageIndex { get; private set; }
			public int EndPageIndex { get; private set; }
			public int PagesCount => EndPageIndex - StartPageIndex + 1;

			public PageRange(Region region, int startIndex, int endIndex)
			{
				Region = region;
				StartPageIndex = startIndex;
				EndPageIndex = endIndex;
			}

			public bool IsPageInRange(int pageIndex) { return pageIndex >= StartPageIndex && !(pageIndex > EndPageIndex); }
		}

		/// <summary>
		/// Built in region order with no gaps, so each range starts one past the previous range's
		/// end.
		/// </summary>
		private readonly List<PageRange> _pageRanges = new List<PageRange>();

		/// <summary>
		/// Gets the label size in dots.
		/// </summary>
		/// <value>The size of the label in dots.</value>
		[SuppressMessage("ReSharper", "PossibleNullReferenceException")]
		private Size LabelSize
		{
			get
			{
				if (_design != null)
				{
					// The size comes only from the first region's page properties, and portrait
					// orientation swaps width and height.
					var region = _design.Regions.First();
					var width = region.PageProperties.SubLabelWidth.InchesToDots();
					var height = region.PageProperties.SubLabelHeight.InchesToDots();
					var orientation = region.PageProperties.PageOrientation;
					return new Size(orientation == PageOrientation.Portrait ? height : width,
					                orientation == PageOrientation.Portrait ? width : height);
				}
				return Size.Empty;
			}
		}

		/// <summary>
		/// Gets the page index in current region, useful for getting label content.
		/// </summary>
		/// <value>The page index in current region.</value>
		private int PageIndexInCurrentRegion
		{
			get
			{
				if (_pageRanges.Count == 0) return _pageIndex;
				// Sums the pages of every range before the current region's range. For example,
				// with ranges [0..2] and [3..4] and _pageIndex 4, this subtracts 3 and gives index
				// 1 within the region.
				var prevPageRanges = _pageRanges.TakeWhile(r => r.Region != CurrentRegion);
				return prevPageRanges.Count() == 0 ? _pageIndex :
					_pageIndex - prevPageRanges.Sum(r => r.PagesCount);
			}
		}

		private LabelContent CurrentLabelContent
		{
			get
			{
				if (CurrentRegion == null) return null;
				// Matches LabelNumber against the region-relative index, so label numbers are
				// expected to be zero-based within each region.
				return CurrentRegion.LabelContents.FirstOrDefault(l => l.LabelNumber == PageIndexInCurrentRegion);
			}
		}

		/// <summary>
		/// Gets the current region.
		/// </summary>
		/// <value>The current region.</value>
		public Region CurrentRegion
		{
			get
			{
				if (_pageRanges.Count == 0) return null;
				// Finds the range containing the global page index.
				var p = _pageRanges.FirstOrDefault(r => r.IsPageInRange(_pageIndex));
				return p.Region;
			}
		}

		/// <summary>
		/// Gets the pages count in current design.
		/// </summary>
		/// <value>The pages count.</value>
		public int PagesCount => _pageRanges.Count == 0 ? 0 : _pageRanges.Sum(r => r.PagesCount);

		/// <summary>
		/// Gets the page number.
		/// </summary>
		/// <value>The page number.</value>
		public int PageNumber { get { return _pageIndex + 1; } }

		public bool HideCutOutline { get; set; }

		private static readonly DependencyPropertyKey PageColorPropertyKey =
			DependencyProperty.RegisterReadOnly("PageColor", typeof(Color?), typeof(PrintPreviewSurface), new PropertyMetadata());

		// ReSharper disable once UnusedMember.Global
		public static readonly DependencyProperty PageColorProperty = PageColorPropertyKey.DependencyProperty;

		public Color? PageColor
		{
			get { return (Color?)GetValue(PageColorProperty); }
			private set { SetValue(PageColorPropertyKey, value); }
		}

		/// <summary>
		/// Regions with no printable labels get no range, so they can never be shown. For example,
		/// quantities 3, 0 and 2 give the ranges [0..2] and [3..4].
		/// </summary>
		private void BuildPageRanges(Design design)
		{
			_pageRanges.Clear();
			var index = 0;
			foreach (var region in design.Regions)
			{
				var qty = region.LabelContents.GetPrintableLabelQty();
				if (qty == 0) continue;
				_pageRanges.Add(new PageRange(region, index, index + qty - 1));
				index += qty;
			}
		}

		private void SetPageColor()
		{
			if (CurrentRegion == null) return;
			PageColor = CurrentRegion.BackColor;
		}

		/// <summary>
		/// Refreshes the page colour before the layout and render passes, because those passes read
		/// the same current region.
		/// </summary>
		private void Invalidate()
		{
			SetPageColor();
			InvalidateMeasure();
			InvalidateVisual();
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			// An unbounded dimension, such as inside a ScrollViewer, can't be used to compute a
			// fit ratio.
			if (double.IsInfinity(availableSize.Height) || double.IsInfinity(availableSize.Width))
			{
				if (!LabelSize.IsEmpty)
				{
					//if the parent layout does not have a preferred size then measure the desired size the control would like to use
					//to render with no scale, using the actual pixels to dots ratio
					//ref: http://msdn.microsoft.com/en-us/library/system.windows.frameworkelement.measureoverride.aspx
					return LabelSize;
				}
				return base.MeasureOverride(availableSize);
			}

			// With no label on the current page, the control takes the whole space offered.
			if (CurrentLabelContent == null) return availableSize;

			double xRatio = LabelSize.Width / availableSize.Width;
			double yRatio = LabelSize.Height / availableSize.Height;

			// Clamping the larger ratio to at least 1 means the label can shrink but is never
			// magnified. For example, an 800x400 label in 400x400 gives ratios 2 and 1, a zoom of
			// 0.5 and a size of 400x200.
			double zoomRatio = 1.0 / Math.Max(Math.Max(xRatio, yRatio), 1);

			return new Size(LabelSize.Width * zoomRatio, LabelSize.Height * zoomRatio);
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			// Keeps the scaled size from measuring instead of stretching to the final size.
			if (CurrentLabelContent != null) return DesiredSize;

			return base.ArrangeOverride(finalSize);
		}

		protected sealed override void OnRender(DrawingContext wpfDrawingContext)
		{
			using (var drawingContext = SyranexDrawingContext.Create(wpfDrawingContext))
			{
				// The base draws the background first, so it stays unscaled behind the label.
				base.OnRender(drawingContext.WpfDrawingContext);
				if (CurrentLabelContent == null) return;

				double xRatio = LabelSize.Width / ActualWidth;
				double yRatio = LabelSize.Height / ActualHeight;

				// Uses the same fit rule as MeasureOverride, but with the actual arranged size.
				double zoomRatio = 1.0 / Math.Max(Math.Max(xRatio, yRatio), 1);

				var entities = CurrentLabelContent.LabelEntities;

				drawingContext.PushTransform(new ScaleTransform(zoomRatio, zoomRatio));

				foreach (var entity in entities)
				{
					var renderer = RendererFactory.GetRenderer(entity.TypeId);
					var overrides = new RenderOverride
					{
						HideCutOutline = HideCutOutline
					};
					renderer.Render(drawingContext, entity, DrawMode.Color, overrides);
				}
				// Pops the scale pushed above, so later drawing on this context isn't scaled.
				drawingContext.Pop();
			}
		}

		public override bool CanGoNextPage()
		{
			// PageNumber is one-based, so the last page is reached when it equals PagesCount.
			return PageNumber < PagesCount;
		}

		public override bool CanGoPrevPage()
		{
			return PageNumber > 1;
		}

		public override void GoPrevPage()
		{
			if (!CanGoPrevPage()) return;
			GoToPage(PageNumber - 1);
		}

		public override void GoNextPage()
		{
			if (!CanGoNextPage()) return;
			GoToPage(PageNumber + 1);
		}

		public override void GoToPage(int pageNumber)
		{
			if (_design == null) return;
			// Converts the one-based page number to the zero-based index that CurrentRegion and
			// PageIndexInCurrentRegion read.
			_pageIndex = pageNumber - 1;
			Invalidate();
		}

		public override void DisplayDesign(Design udfDesign, LabelPartInfo partInfo)
		{
			_design = udfDesign;
			_pageIndex = 0;
			// The page ranges have to exist before Invalidate, because SetPageColor reads
			// CurrentRegion from them.
			BuildPageRanges(_design);
			Background = Brushes.White;
			Invalidate();
		}
	}
}
