using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.LabelPartsDB;

namespace TORVOVO.ManageParts.App
{
	/// <summary>
	/// Used in designing/editing parts
	/// Simpler version of LabelZonesPreview
	/// Derived from Canvas to remove background color in Design/Core/LabelZonesPreview.cs that, when used, covers the outline.
	/// </summary>
	public class PartEditorLabelPreview : Canvas
	{
		#region Dependency Properties

	    public static readonly DependencyProperty UnprintableColorProperty =
	       DependencyProperty.Register("UnprintableColor", typeof(Color), typeof(PartEditorLabelPreview), new PropertyMetadata(Colors.DarkGray));

	    public static readonly DependencyProperty LabelColorProperty =
	        DependencyProperty.Register("LabelColor", typeof(Color), typeof(PartEditorLabelPreview), new PropertyMetadata(Colors.White));

		public static readonly DependencyProperty OutlineColorProperty =
			DependencyProperty.Register("OutlineColor", typeof(Color), typeof(PartEditorLabelPreview), new PropertyMetadata(Colors.Red));

		public static readonly DependencyProperty OutlineThicknessProperty =
			DependencyProperty.Register("OutlineThickness", typeof(double), typeof(PartEditorLabelPreview), new PropertyMetadata(2.0));

		#endregion

	    private LabelPartInfo _partToRender;
		/// <summary>
		/// The LabelPartInfo from what this is rendering
		/// </summary>
		public LabelPartInfo PartToPreview
		{
		    get { return _partToRender; }
		    set { _partToRender = value; }
		}

		/// <summary>
		/// The currently selected Zone, this highlights it
		/// </summary>
		public Guid? SelectedZoneId { get; set; }

		/// <summary>
		/// List of current zones being rendered
		/// </summary>
		public IList<ZoneItem> Zones { get; private set; }

		#region Properties to Bind to 

		/// <summary>
		/// The color Unprintable Zones are rendered
		/// </summary>
		public Color UnprintableColor
		{
			get { return (Color)GetValue(UnprintableColorProperty); }
			set { SetValue(UnprintableColorProperty, value); }
		}

		/// <summary>
		/// The color the selected Zone's outline is rendered in
		/// </summary>
		public Color OutlineColor
		{
			get { return (Color)GetValue(OutlineColorProperty); }
			set { SetValue(OutlineColorProperty, value); }
		}

		/// <summary>
		/// The thickness of the outline
		/// </summary>
		public double OutlineThickness
		{
			get { return (double)GetValue(OutlineThicknessProperty); }
			set { SetValue(OutlineThicknessProperty, value); }
		}

		/// <summary>
		/// The color printable Zones are rendered
		/// </summary>
		public Color LabelColor
		{
			get { return (Color)GetValue(LabelColorProperty); }
			set { SetValue(LabelColorProperty, value); }
		}

		#endregion

		/// <summary>
		/// The size of the current part being rendered.
		/// Used by XAML to scale rendering
		/// </summary>
		public Size LabelSize
		{
			get
			{
				if (_partToRender != null)
				{
					// Width and height are first converted from part units to inches and then to
					// dots, so the preview scales with the printer's dot grid and not with screen
					// pixels.
					var actualWidth = _partToRender.Width.PartDimensionInInches().InchesToDots();
					var actualHeight = _partToRender.Height.PartDimensionInInches().InchesToDots();
					// Both branches return width by height, so the orientation does not change the
					// size that is reported.
					switch (_partToRender.OutputOrientation)
					{
						case 0: //portrait
							return new Size(actualWidth, actualHeight);
						default: //treat everything else as landscape
							return new Size(actualWidth, actualHeight);
					}

				}

				// Size.Empty has infinite negative width and height, not zero, so XAML scaling
				// bound to this value has to allow for a part that has not been set.
				return Size.Empty;
			}
		}

		/// <summary>
		/// inits a new PartEditorLabelPreview instance.
		/// </summary>
		public PartEditorLabelPreview()
		{
			Zones = new List<ZoneItem>();
		}

		//https://msdn.microsoft.com/en-us/library/system.windows.controls.canvas.aspx: The default behavior of Canvas is to clip the positions of children where they overlap the content area
        protected override Size MeasureOverride(Size constraint)
        {
            // Zones are rebuilt on every measure pass, so a change to PartToPreview shows up only
            // after the layout is invalidated.
            CreateZones();
            UpdateZones();

            return base.MeasureOverride(constraint);
        }
        protected override Size ArrangeOverride(Size arrangeBounds)
        {    
            return base.ArrangeOverride(arrangeBounds);
        }

		/// <summary>
		/// Called when the part needs to be rendered
		/// </summary>
		/// <param name="drawingContext"></param>
		protected override void OnRender(DrawingContext drawingContext)
		{
            base.OnRender(drawingContext);
			foreach (var zone in Zones)
			{
				// A new brush and pen are allocated for every zone on each render. Only the zone
				// whose Id matches SelectedZoneId gets a visible outline; the default Pen draws
				// none.
				Brush fillColor = zone.LabelZoneInfo.ZoneType == ZoneType.Printable
					? new SolidColorBrush(LabelColor)
					: new SolidColorBrush(UnprintableColor);

				var outline = zone.Id == SelectedZoneId
					? new Pen(new SolidColorBrush(OutlineColor), OutlineThickness)
					: new Pen();

				switch (zone.LabelZoneInfo.Shape)
				{
					case ZoneShape.Rectangular:
						drawingContext.DrawRectangle(fillColor, outline, zone.BoundsRect);
						break;

					case ZoneShape.Round:
						{
							Point lCenter = new Point(zone.BoundsRect.MiddleX(), zone.BoundsRect.MiddleY());
							drawingContext.DrawEllipse(
							   fillColor,
							   outline,
							   lCenter,
							   zone.Width / 2,
							   zone.Height / 2);
							break;
						}
					case ZoneShape.Rounded:
						// The corner radius is capped at the larger of the zone's width and
						// height, in part units, before it is converted to dots. For example, a
						// zone 100 by 40 with a radius of 150 is drawn with a radius of 100.
						var maxNumber = zone.LabelZoneInfo.Width > zone.LabelZoneInfo.Height ? zone.LabelZoneInfo.Width : zone.LabelZoneInfo.Height;

						var convertedCornerRadius = zone.LabelZoneInfo.CornerRadius > maxNumber ?
							maxNumber.PartDimensionInInches().InchesToDots()
							: zone.LabelZoneInfo.CornerRadius.PartDimensionInInches().InchesToDots();

						drawingContext.DrawRoundedRectangle(
							fillColor,
							outline,
							zone.BoundsRect,
							convertedCornerRadius, //radiusX
							convertedCornerRadius); //radiusY
						break;
				}
			}
			
		}
		/// <summary>
		/// Updates zones based on the current set of <see cref="PartToPreview"/>
		/// </summary>
		public void UpdateZones()
		{
			LabelPartInfo tempPart = PartToPreview;

			if (tempPart == null)
			{
				return;
			}

			if (tempPart.IsContinuous)
			{
				// Continuous parts are cloned so that the height changes below affect only the
				// preview copy and not the part being edited.
				tempPart = PartToPreview.Clone();
				foreach (LabelZoneInfo zone in tempPart.Zones)
				{
					 if (zone.Height == PartToPreview.Height)
					{
						zone.Height = tempPart.Height;
					}
				}
			}
		   
			foreach (LabelZoneInfo zoneInfo in tempPart.Zones)
			{
				// Zones are matched by Id against those made in CreateZones; a zone info with no
				// matching item is skipped, not added.
				ZoneItem zone = Zones.Where(x => x.LabelZoneInfo != null && x.LabelZoneInfo.Id == zoneInfo.Id).FirstOrDefault();
				if (zoneInfo.ZoneType == ZoneType.Printable || zoneInfo.ZoneType == ZoneType.Unprintable)
				{
					if (zone != null)
						zone.UpdateFromLabelZoneInfo(zoneInfo, tempPart, false);
				}
			}
	  
			// A part with no zones is shown as a single zone covering the whole part, the same
			// fallback CreateZones uses.
			if (tempPart.Zones.Count == 0)
			{
				ZoneItem zone = Zones.FirstOrDefault();
				if (zone != null)
					zone.UpdateFromPartInfo(tempPart, tempPart.Height);
			}		
		}

		/// <summary>
		/// creates zones to preview.
		/// </summary>
		private void CreateZones()
		{

			if (PartToPreview == null)
			{
				return;
			}
			// Cleared only after the null check, so when the part is null the previous zones
			// remain and are still drawn.
			Zones.Clear();
			// update zone width and height to be separator as well
			LabelPartInfo tempPart = PartToPreview;

			// Unlike UpdateZones, this works on PartToPreview itself without cloning, so any
			// height assignment here writes into the part being edited.
			if (tempPart.IsContinuous)
			{
				foreach (LabelZoneInfo zone in tempPart.Zones)
				{
					if (zone.Height == PartToPreview.Height)
					{
						zone.Height = tempPart.Height;
					}
				}
			}

			foreach (LabelZoneInfo zoneInfo in tempPart.Zones)
			{
				// Only printable and unprintable zones are previewed; zones of any other type get
				// no item.
				if (zoneInfo.ZoneType == ZoneType.Printable || zoneInfo.ZoneType == ZoneType.Unprintable)
				{
					var zone = new ZoneItem(zoneInfo, tempPart, false);
					zone.DrawShape.Fill = new SolidColorBrush(zoneInfo.ZoneType == ZoneType.Printable ? LabelColor : UnprintableColor);
					Zones.Add(zone);
				}
			}
			if (tempPart.Zones.Count == 0)
			{
				ZoneItem zone = new ZoneItem(tempPart);
				zone.DrawShape.Fill = new SolidColorBrush(LabelColor);
				Zones.Add(zone);
			}
		}
	}
}
