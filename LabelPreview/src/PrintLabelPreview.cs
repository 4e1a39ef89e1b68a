using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Ink;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.UDF;
using PrintEngine.Common.Framework;
using PrintEngine.Renderers;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF.Extensions;
using PrintEngine.Common.Framework.Renderers;
using System.Windows.Media.Imaging;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace LabelPreview
{
	public class PrintLabelPreview : Control
	{
		private Region _region;
		private LabelPartInfo _partInfo;
		private LabelPartInfo _installedPartInfo;
		private LabelOutputOrientation _originalOrientation;
		private double _minLabelLength; 
		private double _maxLabelLength;
		private bool _outlineWithDashedRect;
        private bool _isTiling = false;
		private Point _originOffset;

        /// <summary>
        /// LabelOutputOrientation in which the label was originally designed.
        /// </summary>
		public LabelOutputOrientation OriginalOrientation
		{
			get { return _originalOrientation; }
		}	
	
		/// <summary>
		/// The current LabelContent being used to preview
		/// </summary>
        public LabelContent CurrentLabelContent { get; private set; }

		public Region CurrentRegion
		{
			get { return _region; }
		}

        public LabelPartInfo PartInfo
        {
            get { return _partInfo; }
        }
	
		/// <summary>
		/// Maximum label length in inches.
		/// </summary>
		public double MaxLabelLength
		{
			get
			{
				return _maxLabelLength;
			}
			set
			{
				_maxLabelLength = value;
			}
		}
	
		/// <summary>
		/// Minimum label length in inches
		/// </summary>
		public double MinLabelLength
		{
			get
			{
				return _minLabelLength;
			}
			set
			{
				_minLabelLength = value;
			}
		}

		/// <summary>
		/// Gets the size, in device-independent pixels, of a single label.
		/// </summary>
        public Size LabelSize
        {
            get
            {
			    if(_region != null && _partInfo != null)
			    {
				    var labelWidth = _region.PageProperties.SubLabelWidth.InchesToDots();	//Label width is independant from label length.
				    var labelLength = _region.PageProperties.SubLabelHeight.InchesToDots();

				    //If the length is overriden (say by design editor).
				    if(CurrentLabelContent.OverrideLabelLength.HasValue && PartInfo.IsContinuous)
				    {
					    labelLength = CurrentLabelContent.OverrideLabelLength.Value.PartDimensionInInches().InchesToDots();
				    }

					// When tiling, the width becomes a whole number of installed-part widths,
					// which can be wider than the part itself.
					if(_installedPartInfo != null && _isTiling)
						labelWidth = GetTiledOutputTotalPartWidth();

				    // Portrait output swaps the axes, so the label length becomes the preview
				    // width.
				    var outputOrientation = _partInfo.OutputOrientation;
				    var labelSize = new Size(
					    outputOrientation == PrintEngine.LabelPartsDB.LabelOutputOrientation.Portrait ? labelLength : labelWidth, 
					    outputOrientation == PrintEngine.LabelPartsDB.LabelOutputOrientation.Portrait ? labelWidth : labelLength);

				    return labelSize;
			    }

			    // Callers check IsEmpty; Size.Empty has negative infinite dimensions and must not
			    // be used in arithmetic.
			    return Size.Empty;
		    }
	    }

		/// <summary>
		/// Sets the background color of the preview.
		/// </summary>
		public Color LabelBackground { get; set; }

		/// <summary>
		/// When rendering, we need to know where on the stock we're currently rendering 
		/// so we know which parts to pull from a zone container
		/// </summary>
		public bool IsLayoutAcrossTerminalStripZones { get; set; }

		/// <summary>
		/// Initializes a new instance of class <see cref="PrintLabelPreview"/>.
		/// </summary>
		/// <param name="labelContent">The LabelContent to render.</param>
		/// <param name="region">The designated LabelPrinter region.  
		/// Use the PrintJob's CurrentRegion for this value.</param>
		/// <param name="partInfo">Specifies part information.</param>
		public PrintLabelPreview(LabelContent labelContent, Region region, LabelPartInfo partInfo)
		{								
			CurrentLabelContent = labelContent;
			_region = region;
			LabelBackground = _region.BackColor;
			_originOffset = new Point(0,0);
			_partInfo = partInfo;

			this.ClipToBounds = true;
			_outlineWithDashedRect = false;
		}

		/// <summary>
		/// Initializes a new instance of class <see cref="PrintLabelPreview"/>.
		/// </summary>
		/// <param name="labelContent">The LabelContent to render.</param>
		/// <param name="region">The designated LabelPrinter region.  
		/// Use the PrintJob's CurrentRegion for this value.</param>
		/// <param name="partInfo">Specifies part information.</param>
		/// <param name="originalOrientation">LabelOutputOrientation in which the
		/// label was originally designed.</param>		
		public PrintLabelPreview(LabelContent labelContent, Region region, LabelPartInfo partInfo, LabelOutputOrientation originalOrientation)
			:this(labelContent, region, partInfo)
		{
			_originalOrientation = originalOrientation;
			LabelBackground = _region.BackColor;
			_originOffset = new Point(0, 0);
			_outlineWithDashedRect = false;

		}

		/// <summary>
		/// Initializes a new instance of class <see cref="PrintLabelPreview"/>.
		/// </summary>
		/// <param name="labelContent">The LabelContent to render.</param>
		/// <param name="region">The designated LabelPrinter region.  
		/// Use the PrintJob's CurrentRegion for this value.</param>
		/// <param name="partInfo">Specifies part information.</param>
		/// <param name="originalOrientation">LabelOutputOrientation in which the
		/// label was originally designed.</param>		
		/// <param name="minLabelLength">The minimum label length in inches.</param>
		/// <param name="maxLabelLength">the maximum label length in inches.</param>
		public PrintLabelPreview(LabelContent labelContent, Region region, LabelPartInfo partInfo, LabelOutputOrientation originalOrientation, double minLabelLength, double maxLabelLength)
			:this(labelContent, region, partInfo, originalOrientation)
		{
			_minLabelLength = minLabelLength;
			_maxLabelLength = maxLabelLength;
			LabelBackground = _region.BackColor;
			_originOffset = new Point(0, 0);
			_outlineWithDashedRect = false;
		}

		/// <summary>
		/// Returns a <see cref="System.Windows.Size"/> that represents the render size scaled in
		/// proportion to the MeasureOverride of the UIElement
		/// </summary>
		/// <param name="availableSize">The available size that a parent element can give to the child element. </param>
		/// <returns>The <see cref="System.Windows.Size"/> that represents the render size scaled in
		/// proportion to the MeasureOverride of the UIElement</returns>
		protected override Size MeasureOverride(Size availableSize)
		{
            // Calculate the physical size of the label preview in pixels.
            // The label size only determines the aspect ratio.
            Size PhysicsalSizeRatio;
            // Under unbounded layout, such as a ScrollViewer or StackPanel, the control asks for
            // the label's natural size in dots.
            if (Double.IsInfinity(availableSize.Height) || Double.IsInfinity(availableSize.Width))
            {
                if (CurrentLabelContent != null && !LabelSize.IsEmpty)
                    return LabelSize;
                return base.MeasureOverride(availableSize);
            }

            if (CurrentLabelContent == null || LabelSize.IsEmpty)
                return availableSize;

            // Scales uniformly so the larger overflow decides the fit. Example: label 400x200 in
            // 200x200 gives ratios 2 and 1, so targetRatio is 0.5 and the result is 200x100.
            double widthRatio = LabelSize.Width / availableSize.Width;
            double heightRatio = LabelSize.Height / availableSize.Height;
            double targetRatio = 1 / Math.Max(widthRatio, heightRatio);

            PhysicsalSizeRatio = new Size(LabelSize.Width * targetRatio, LabelSize.Height * targetRatio);

            return PhysicsalSizeRatio;
        }

		/// <summary>
		/// Returns a <see cref="System.Windows.Size"/> that represents the final arranged size.
		/// </summary>
		/// <param name="finalSize">The final area within the parent that this object should use to arrange.</param>
		/// <returns>Returns a <see cref="System.Windows.Size"/> that represents the final arranged size.</returns>
		protected override Size ArrangeOverride(Size finalSize)
		{
			return base.ArrangeOverride(finalSize);
		}

		/// <summary>
		/// Responds to the System.Windows.UIElement.OnRender(System.Windows.Media.DrawingContext)
		/// method.
		/// </summary>
		/// <param name="drawingContext">The drawing instructions for a specific element.</param>
		protected override sealed void OnRender(DrawingContext drawingContext)
		{
			// The wrapper is disposed after both renders, so the WPF context must not be kept
			// beyond this block.
			using (SyranexDrawingContext syranexDrawingContext = SyranexDrawingContext.Create(drawingContext))
			{
				OnRender(syranexDrawingContext);
				base.OnRender(syranexDrawingContext.WpfDrawingContext);
			}
		}

		protected virtual void OnRender(SyranexDrawingContext syranexDrawingContext)
		{
			// Without content or part info nothing is drawn, not even the backing.
			if (CurrentLabelContent == null || PartInfo == null)
				return;

			Rect rect = new Rect(new Point(0, 0), this.RenderSize);

			SolidColorBrush brush = null;

			//Rendering slitable sleeve-
			bool renderSlitSleeve = false;

			// Slit sleeve stock draws only its zones, with no backing rectangle, so brush stays
			// null on that path.
			if (PartInfo.Zones.Count > 0 && PartInfo.IsSlitSleeve == true)
			{
				renderSlitSleeve = true;	//Only want to render the zones if we are slit sleeve.
			}
			else if (PartInfo.Zones.Count > 0)
			{
				brush = Brushes.Gray;
			}
			else
			{              
				brush = new SolidColorBrush(LabelBackground);
			}

			if (!renderSlitSleeve)
			{
				//Label backing, as well as anything that's not slitable sleeved.
				Pen pen;
				// A gray brush means the part has zones; with a dashed outline it gets a darker
				// edge so the edge stands out against the gray.
				if (brush.Color == Brushes.Gray.Color && _outlineWithDashedRect)
				{
					pen = new Pen(Brushes.DarkGray, 1);
				}
				else
				{
					pen = new Pen(Brushes.Gray, 1);
				}

				if (_outlineWithDashedRect)
				{
					DashStyle myDashStyle = new DashStyle(new double[] { 5,10}, 0);
					pen.DashStyle = myDashStyle;
				}

				// Frozen brushes can be shared with the render thread without change tracking.
				brush.Freeze();
				syranexDrawingContext.DrawRectangle(brush, pen, rect);	//Draw backing.
			}
            EntityCollection labelGraphics = CurrentLabelContent.LabelEntities;

			// Render label dividers if any
			foreach (LabelZoneInfo zone in PartInfo.Zones)
			{
                // The clone is changed below, such as its height overridden, so the part's own
                // zone data stays untouched.
                LabelZoneInfo zoneClone = zone.Clone();

				// A fully transparent zone color means the zone uses the label background.
				Color zoneColor = zone.BackColor == Color.FromArgb(0, 0, 0, 0) ? LabelBackground : zone.BackColor;

				if (zoneClone.ZoneType == ZoneType.Label)
					brush = new SolidColorBrush(zoneColor);	//Normal zone type
				else
					brush = Brushes.Gray;   //Hide thing (RFID, etc)

				if (PartInfo.IsContinuous)
				{
					// For continuous stock the designer's length override replaces the zone
					// height, except when laying out across terminal strip zones.
					if (CurrentLabelContent.OverrideLabelLength != null
                        && !IsLayoutAcrossTerminalStripZones)
					{
                        zoneClone.Height = CurrentLabelContent.OverrideLabelLength.Value;
					}
				}

                Rect zoneRect = new Rect();
                zoneRect.Height = zoneClone.Height.PartDimensionInInches().InchesToDots();	//Zone height represents amount to cut.
                zoneRect.Width = zoneClone.Width.PartDimensionInInches().InchesToDots();	//Zone width represents amount to cut.            
                zoneRect.X = zoneClone.OffsetX.PartDimensionInInches().InchesToDots();
                zoneRect.Y = zoneClone.OffsetY.PartDimensionInInches().InchesToDots();

				if (IsLayoutAcrossTerminalStripZones == false)
				{
                    if (_originalOrientation == LabelOutputOrientation.Portrait
                        && PartInfo.OutputOrientation != LabelOutputOrientation.Landscape)
                    {
                        // Rotating 90 degrees about the origin moves the rect to negative X;
                        // adding the label width shifts it back into view.
                        zoneRect = new RotateTransform(90, 0, 0).TransformBounds(zoneRect);
                        zoneRect.X += LabelSize.Width;
                    }

                    if (_originalOrientation != PartInfo.OutputOrientation &&
                        _originalOrientation == LabelOutputOrientation.Landscape)
                    {
                        zoneRect = new RotateTransform(90, 0, 0).TransformBounds(zoneRect);
                        zoneRect.X += LabelSize.Width;
                    }
				}
				else
				{
					if (PartInfo.OutputOrientation == LabelOutputOrientation.Portrait)
					{
						// The pt0 point here is relative to the printable layout.  We need to shift the X over
						// to the correct location
						zoneRect = new RotateTransform(-90, 0, 0).TransformBounds(zoneRect);

						// Printable zones are shifted by their own width plus twice their X
						// offset, and other zones by the label width.
						if (zoneClone.Name.StartsWith("TB_PRINTABLE_ZONE_"))
						{
							zoneRect.Y += (zoneClone.Width + zoneClone.OffsetX*2).PartDimensionInInches().InchesToDots();	// Convert from inches to device independant dots
						}
						else
						{
							zoneRect.Y += LabelSize.Width;
						}

					}
				}

                // Zone borders use an empty Pen, so only the fill shows.
                if (zoneClone.Shape == ZoneShape.Ellipse)
				{
					syranexDrawingContext.DrawEllipse(brush, new Pen(), zoneRect.GetCenter(), zoneRect.Width/2, zoneRect.Height/2);
				}
				else if (zoneClone.Shape == ZoneShape.Rectangle)
				{
					syranexDrawingContext.DrawRectangle(brush, new Pen(), zoneRect);
				}
				else // RoundedRectangle
				{
					syranexDrawingContext.DrawRoundedRectangle(brush, new Pen(), zoneRect, zoneClone.CornerRadius.PartDimensionInInches().InchesToDots(), zoneClone.CornerRadius.PartDimensionInInches().InchesToDots());
				}
			}


			//Draw origin offset if we need to
			if (_originOffset.X != 0 || _originOffset.Y != 0)
			{
				syranexDrawingContext.PushTransform(new TranslateTransform(_originOffset.X, _originOffset.Y));
			}

			// Render Label Content
            var renderOverride = new RenderOverride { bDontDrawBorderAroundtemplateRichTextShape = true, DrawTransparentBackground = true };

			foreach (EntityBase entity in labelGraphics)
			{

                // Zone container children are drawn inside the container's own rotation, about the
                // container's center.
                if (entity is ZoneContainerEntity)
                {
                    var zoneContainer = (ZoneContainerEntity)entity;
                    var isRotated = false;

                    // Draw zone container rotation transform
                    if (entity.Rotation != 0)
                    {
                        // ZoneBounds are multiplied by 96, the WPF pixels per inch, and offset by
                        // the container position to find the rotation center.
                        double zoneX = (zoneContainer.ZoneBounds.X * 96);
                        double zoneY = (zoneContainer.ZoneBounds.Y * 96);
                        double zoneWidth = zoneContainer.ZoneBounds.Width * 96;
                        double zoneHeight = zoneContainer.ZoneBounds.Height * 96;

                        double x = zoneX + zoneContainer.Position.X;
                        double y = zoneY + zoneContainer.Position.Y;

                        double centerX = x + zoneWidth / 2;
                        double centerY = y + zoneHeight / 2;

                        // A 180 degree turn is drawn as a point reflection through the center,
                        // which gives the same result.
                        if (entity.Rotation == 180)
                        {
                            ScaleTransform transform = new ScaleTransform(-1, -1, centerX, centerY);
                            syranexDrawingContext.PushTransform(transform);
                        }
                        else
                        {
                            RotateTransform transform = new RotateTransform(entity.Rotation, centerX, centerY);
                            syranexDrawingContext.PushTransform(transform);
                        }
                        isRotated = true;
                    }

                    foreach(var zoneEntity in zoneContainer.LabelEntities)
                    {
                        IRenderer renderer = RendererFactory.GetRenderer(zoneEntity.TypeId);
                        renderer.Render(syranexDrawingContext, zoneEntity, DrawMode.Screen, renderOverride);
                    }

                    // Pops only what was pushed above, so the origin offset stays on the stack.
                    if(isRotated)
                    {
                        syranexDrawingContext.Pop();
                    }
                }


				// Zone containers fall through to here as well, so they also reach their own
				// renderer after their children.
				IRenderer r = RendererFactory.GetRenderer(entity.TypeId);

                // Resize the barcode component to fit frame
                var barcodEntity = entity as BarcodeEntity;
                // Fit-to-frame barcodes are measured first so the entity takes its native width
                // and height before rendering.
                if (barcodEntity != null && barcodEntity.IsFitToFrame && r is BarcodeRenderer)
                {
                    // Measure the entity to get its native resolution
                    r.Measure(entity);
                    // Set width and height with native resolution
                    entity.Width = barcodEntity.Width;
                    entity.Height = barcodEntity.Height;
				}

				r.Render(syranexDrawingContext, entity, DrawMode.Printer, renderOverride);
			}        

			// Tiling lines are drawn inside the origin offset so they line up with the content.
			if (_installedPartInfo != null && _isTiling)
			{
				DrawTiledOutput(syranexDrawingContext);
			}

			if (_originOffset.X != 0 || _originOffset.Y != 0)
			{
				syranexDrawingContext.Pop();
			}

			// The watermark is drawn after the offset is popped, so it stays pinned to the label's
			// top right corner.
			DrawRfidWatermark(syranexDrawingContext);
		}
        
		protected override AutomationPeer OnCreateAutomationPeer()
		{
			return new PrintLabelPreviewAutomationPeer(this);
		}


		public void OutlineWithDashedRect(bool bOutlineWithDashedRect)
		{
			_outlineWithDashedRect = bOutlineWithDashedRect;
		}

		public void SetOriginOffset(Point originOffset)
		{
			_originOffset.X = originOffset.X;
			_originOffset.Y = originOffset.Y;
		}
		#region Tiled Output

		internal void OutlineTiledOutput(LabelPartInfo installedPart, bool isTiling)
		{
			// Tiling needs an installed part; a null part is rejected here, not when drawing.
			if (installedPart == null)
				throw new ArgumentException("A part has to be installed and passed in to visually represent tiling in print preview.", "installedPart");
			
			this._installedPartInfo = installedPart;
			_isTiling = isTiling;
		}


		private void DrawTiledOutput(SyranexDrawingContext drawingContext)
		{
			// A zero installed width would divide by zero below, so nothing is drawn.
			if (_partInfo == null || _installedPartInfo.Width == 0)
				return;
			
			Pen dashedPen = new Pen(Brushes.DarkGray, 2);
			DashStyle myDashStyle = new DashStyle(new double[] { 5, 10 }, 0);
			dashedPen.DashStyle = myDashStyle;


			//Width of the part always divides evenly...
			int numSubLabels = _partInfo.Width / _installedPartInfo.Width;

			// Starts at 1 so no line is drawn on the label's leading edge.
			for (int i = 1; i <= numSubLabels; i++)
			{
				Point point1, point2;
				if (PartInfo.OutputOrientation == LabelOutputOrientation.Portrait)
				{
					// In portrait the tile lines run horizontally, since the width axis becomes
					// vertical.
					point1 = new Point(0, ((_installedPartInfo.Width).PartDimensionInInches().InchesToDots()) * i);
					point2 = new Point(LabelSize.Width, ((_installedPartInfo.Width).PartDimensionInInches().InchesToDots()) * i);
				}
				else
				{
					point1 = new Point(((_installedPartInfo.Width).PartDimensionInInches().InchesToDots()) * i, 0);
					point2 = new Point(((_installedPartInfo.Width).PartDimensionInInches().InchesToDots()) * i, LabelSize.Height);
				}

				drawingContext.DrawLine(dashedPen, point1, point2);
			}
		}

		/// <summary>
		/// Calculates the LabelPartInfo.WIDTH for a print-job after the sub labels width is accounted for.
		/// </summary>
		/// <returns>The sub-label width, accounting for tile-out</returns>
		private double GetTiledOutputTotalPartWidth()
		{
			int numsub = (int)(Math.Ceiling(((double)PartInfo.Width / (double)_installedPartInfo.Width)));
			return ((_installedPartInfo.Width * numsub).PartDimensionInInches().InchesToDots());
		}

		#endregion

		#region RFID Watermark

		private const double RfidImageWatermarkSizeInches = 0.23;
		private const double RfidWatermarkMarginInches = 0.05;
		private static ImageSource _rfidWatermarkImageSource;
		/// <summary>
		/// Set after the first try even if loading fails, so a missing or bad image is never looked
		/// for again in this process.
		/// </summary>
		private static bool _rfidWatermarkLoadAttempted;

		private void DrawRfidWatermark(SyranexDrawingContext syranexDrawingContext)
		{
			if (CurrentLabelContent == null || CurrentLabelContent.RfidData == null)
				return;

			var imageSource = GetRfidWatermarkImageSource();
			if (imageSource == null)
				return;

			Size labelSize = LabelSize;
			if (labelSize.IsEmpty || labelSize.Width <= 0 || labelSize.Height <= 0)
				return;

			double imageSize = RfidImageWatermarkSizeInches.InchesToDots();
			double margin = RfidWatermarkMarginInches.InchesToDots();

			// The icon is skipped on labels too small to hold it with its margin on both sides.
			if (imageSize + margin * 2 > labelSize.Width || imageSize + margin * 2 > labelSize.Height)
				return;

			double left = labelSize.Width - imageSize - margin;
			double top = margin;

			syranexDrawingContext.DrawImage(imageSource, new Rect(left, top, imageSize, imageSize));
		}

		/// <summary>
		/// Mirrors the geometry in DrawRfidWatermark, scaled to the control's actual size; change
		/// both together or the automation bounds drift from the drawn icon.
		/// </summary>
		internal Rect GetRfidWatermarkBounds()
		{
			if (CurrentLabelContent == null || CurrentLabelContent.RfidData == null)
				return Rect.Empty;

			Size labelSize = LabelSize;
			if (labelSize.IsEmpty || labelSize.Width <= 0 || labelSize.Height <= 0)
				return Rect.Empty;

			double imageSize = RfidImageWatermarkSizeInches.InchesToDots();
			double margin = RfidWatermarkMarginInches.InchesToDots();

			if (imageSize + margin * 2 > labelSize.Width || imageSize + margin * 2 > labelSize.Height)
				return Rect.Empty;

			if (ActualWidth <= 0 || ActualHeight <= 0)
				return Rect.Empty;

			// Uses the same uniform fit as MeasureOverride, so the smaller axis ratio is the
			// scale.
			double scale = Math.Min(ActualWidth / labelSize.Width, ActualHeight / labelSize.Height);
			if (scale <= 0)
				return Rect.Empty;

			double left = (labelSize.Width - imageSize - margin) * scale;
			double top = margin * scale;
			double size = imageSize * scale;

			return new Rect(left, top, size, size);
		}

		private static ImageSource GetRfidWatermarkImageSource()
		{
			if (_rfidWatermarkImageSource != null || _rfidWatermarkLoadAttempted)
				return _rfidWatermarkImageSource;

			_rfidWatermarkLoadAttempted = true;

			try
			{
				string imagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", "rfid_watermark.png");
				if (File.Exists(imagePath))
				{
					BitmapImage bitmapImage = new BitmapImage();
					bitmapImage.BeginInit();
					bitmapImage.UriSource = new Uri(imagePath);
					// OnLoad reads the whole file during EndInit, so the file is not kept open.
					bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
					bitmapImage.EndInit();
					// Frozen so the single static image can be shared across threads and
					// instances.
					bitmapImage.Freeze();
					_rfidWatermarkImageSource = bitmapImage;
				}
			}
			catch
			{
				_rfidWatermarkImageSource = null;
			}

			return _rfidWatermarkImageSource;
		}
		#endregion
	}


	class PrintLabelPreviewAutomationPeer : UIElementAutomationPeer
	{
		PrintLabelPreview m_PrintLabelPreview = null;
		private int m_labelNumber;

		public PrintLabelPreviewAutomationPeer(PrintLabelPreview owner)
			: base(owner)
		{
			m_PrintLabelPreview = owner;
			// Read once at peer creation; LabelNumber is shown as a 1-based number.
			if (m_PrintLabelPreview.CurrentLabelContent != null)
				m_labelNumber = m_PrintLabelPreview.CurrentLabelContent.LabelNumber + 1;
		}
		protected override string GetAutomationIdCore()
		{
			return "PrintLabelPreview";
		}
		protected override string GetNameCore()
		{
			return "PreviewLabel" + m_labelNumber.ToString();
		}
		protected override List<AutomationPeer> GetChildrenCore()
		{
			List<AutomationPeer> childrenList = new List<AutomationPeer>();
			if (m_PrintLabelPreview != null && m_PrintLabelPreview.CurrentLabelContent != null)
			{
                // Generates EntityBaseAutomationPeer
                EntityCollection labelEntities = m_PrintLabelPreview.CurrentLabelContent.LabelEntities;
                foreach (EntityBase itemEntity in labelEntities)
                {
                    childrenList.Add(new EntityBaseAutomationPeer(m_PrintLabelPreview, itemEntity));
                }

				// The watermark child is listed under the same RfidData condition that draws it.
				if (m_PrintLabelPreview.CurrentLabelContent != null && m_PrintLabelPreview.CurrentLabelContent.RfidData != null)
					childrenList.Add(new PrintPreviewRfidWatermarkAutomationPeer(this, m_labelNumber));
			}
			return childrenList;

		}

		protected override string GetItemStatusCore()
		{
			string sLabelBoundingBox = String.Empty;
			try
			{
                StringBuilder sBoundingBox = new StringBuilder("<Bounds> ");
				// Stamps 0 as the coordinates because WPF rectangle origin and width/height 
				// are in inch, so again no need to convert to inch.
                sBoundingBox.Append("0 ");
				sBoundingBox.Append("0 ");
                // Dividing by 96 gives inches, rounded to one decimal. Example: ActualWidth 192
                // gives "2".
                sBoundingBox.Append(Convert.ToString(Math.Round((m_PrintLabelPreview.ActualWidth / 96), 1)));
                sBoundingBox.Append(" ");
                sBoundingBox.Append(Convert.ToString(Math.Round((m_PrintLabelPreview.ActualHeight / 96), 1)));
                sLabelBoundingBox = sBoundingBox.ToString();
			}
			catch (Exception)
			{

			}

			return sLabelBoundingBox;
		}

		private class PrintPreviewRfidWatermarkAutomationPeer : AutomationPeer, IValueProvider
		{
			private readonly PrintLabelPreviewAutomationPeer _ownerPeer;
			private readonly int _labelNumber;

			public PrintPreviewRfidWatermarkAutomationPeer(PrintLabelPreviewAutomationPeer ownerPeer, int labelNumber)
			{
				_ownerPeer = ownerPeer;
				_labelNumber = labelNumber;
			}

			public bool IsReadOnly
			{
				get { return true; }
			}

			public string Value
			{
				// The Value pattern exposes the fixed name, so test tools can read it; it is
				// read-only.
				get { return GetNameCore(); }
			}

			public void SetValue(string value)
			{
				// Always throws because IsReadOnly is true.
				throw new InvalidOperationException();
			}

			public override object GetPattern(PatternInterface patternInterface)
			{
				if (patternInterface == PatternInterface.Value)
				{
					return this;
				}
				return null;
			}

			protected override string GetAutomationIdCore()
			{
				return "RFID_Watermark_Image_Label_" + _labelNumber.ToString();
			}

			protected override string GetAcceleratorKeyCore()
			{
				return string.Empty;
			}

			protected override string GetAccessKeyCore()
			{
				return string.Empty;
			}

			protected override Rect GetBoundingRectangleCore()
			{
				PrintLabelPreview preview = _ownerPeer.Owner as PrintLabelPreview;
				if (preview == null)
					return Rect.Empty;

				Rect bounds = preview.GetRfidWatermarkBounds();
				if (bounds.IsEmpty)
					return Rect.Empty;

				try
				{
					// Both corners are converted separately, so the result is in screen
					// coordinates.
					Point p1 = preview.PointToScreen(new Point(bounds.Left, bounds.Top));
					Point p2 = preview.PointToScreen(new Point(bounds.Right, bounds.Bottom));
					return new Rect(p1, p2);
				}
				catch (InvalidOperationException)
				{
					return Rect.Empty;
				}
			}

			protected override List<AutomationPeer> GetChildrenCore()
			{
				return new List<AutomationPeer>();
			}

			protected override string GetClassNameCore()
			{
				return "RFIDWatermark";
			}

			protected override string GetHelpTextCore()
			{
				return string.Empty;
			}

			protected override string GetItemStatusCore()
			{
				return string.Empty;
			}

			protected override string GetItemTypeCore()
			{
				return string.Empty;
			}

			protected override Point GetClickablePointCore()
			{
				Rect bounds = GetBoundingRectangleCore();
				if (bounds.IsEmpty)
					return new Point(double.NaN, double.NaN);

				return new Point(bounds.Left + (bounds.Width / 2), bounds.Top + (bounds.Height / 2));
			}

			protected override AutomationControlType GetAutomationControlTypeCore()
			{
				return AutomationControlType.Image;
			}

			protected override string GetLocalizedControlTypeCore()
			{
				return "image";
			}

			protected override AutomationPeer GetLabeledByCore()
			{
				return null;
			}

			protected override AutomationOrientation GetOrientationCore()
			{
				return AutomationOrientation.None;
			}

			protected override string GetNameCore()
			{
				return "RFID Watermark";
			}

			protected override bool IsContentElementCore()
			{
				return true;
			}

			protected override bool IsControlElementCore()
			{
				return true;
			}

			protected override bool IsEnabledCore()
			{
				return true;
			}

			protected override bool IsKeyboardFocusableCore()
			{
				return false;
			}

			protected override bool IsOffscreenCore()
			{
				// Off screen whenever no bounds can be found, including when no watermark is
				// drawn.
				return GetBoundingRectangleCore().IsEmpty;
			}

			protected override bool IsPasswordCore()
			{
				return false;
			}

			protected override bool IsRequiredForFormCore()
			{
				return false;
			}

			protected override bool HasKeyboardFocusCore()
			{
				return false;
			}

			protected override void SetFocusCore()
			{
			}
		}
	}

}
