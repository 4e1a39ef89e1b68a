using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelPartsDB;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// An wrapper for zone information containing easier to work with positioning and bounds
    /// </summary>
    public class ZoneItem
    {
        private Rect bounds;

        public Rect BoundsRect
        {
            get { return bounds; }
            set { bounds = value; }
        }

        /// <summary>
        /// Get the bounds of the zone in inches 
        /// </summary>
        public Rect BoundsRectInInches
        {
            get { return BoundsRect.DotsToInches(); }
        }

        public Shape DrawShape
        {
            get; 
            set;
        }

        public ZoneType Type { get; set; }

        public Guid Id { get; set; }

        public double Height { get { return BoundsRect.Height; }}
        public double Width { get { return BoundsRect.Width; }}

        public LabelZoneInfo LabelZoneInfo { get; private set; }



        public ZoneItem(LabelZoneInfo info, LabelPartInfo partInfo, bool isLayoutAcrossTerminalStripZones = false)
        {
            UpdateFromLabelZoneInfo(info, partInfo, isLayoutAcrossTerminalStripZones);
        }

        /// <summary>
        /// An overload for the label surface only, when there is no zone information
        /// </summary>
        public ZoneItem(LabelPartInfo partInfo)
        {
            UpdateFromPartInfo(partInfo);
        }

        /// <summary>
        /// Zone sizes arrive in ten-thousandths of an inch and are turned into dot bounds; a
        /// negative width or height leaves the bounds and shape unchanged.
        /// </summary>
        public void UpdateFromLabelZoneInfo(LabelZoneInfo info, LabelPartInfo partInfo, bool isLayoutAcrossTerminalStripZones = false)
        {
            // Stored before the size check, so it follows the latest info even when the bounds do
            // not change.
            LabelZoneInfo = info; 

            if (info.Width < 0 || info.Height < 0)
                return;
            
            var r = new Rect();

            r.Y = info.OffsetY;
            r.X = info.OffsetX;

            r.Width = info.Width;
            r.Height = info.Height;

            // For terminal strips laid out across zones, the zones are placed next to each other,
            // hence the rotation and the offsetting by 2 times X. Otherwise the zone is rotated in place.
            if (partInfo.OutputOrientation == LabelOutputOrientation.Landscape)
            {
                if (isLayoutAcrossTerminalStripZones)
                {
                    // A -90 degree turn about the origin moves the zone to negative Y, so it is
                    // shifted back down below.
                    r = new RotateTransform(-90, 0, 0).TransformBounds(r);
                    if (info.Name.StartsWith("TB_PRINTABLE_ZONE_"))
                    {
                        // Printable terminal block zones are shifted by their own width plus twice
                        // the X offset, which places them next to each other.
                        r.Y += info.Width + info.OffsetX * 2;
                    }
                    else
                    {
                        r.Y += partInfo.Width;
                    }
                }
                else
                {
                    // A 90 degree turn about the origin moves the zone to negative X, and the part
                    // height shifts it back.
                    r = new RotateTransform(90, 0, 0).TransformBounds(r);
                    r.X += partInfo.Height;
                }
            }

            // For example, 5000 becomes 0.5 inch before it is converted to dots.
            r.Y = (r.Y / 10000).InchesToDots();
            r.X = (r.X / 10000).InchesToDots();
            r.Width = (r.Width / 10000).InchesToDots();
            r.Height = (r.Height / 10000).InchesToDots();

            // Rounded to four places so that small floating point errors do not reach the layout.
            r.X = r.X.Round(4);
            r.Y = r.Y.Round(4);
            r.Width = r.Width.Round(4);
            r.Height = r.Height.Round(4);

            BoundsRect = r;
            Type = info.ZoneType;

            Id = info.Id;
            
            // The shape is created again only when the zone shape needs a different kind of shape;
            // otherwise later updates resize it.
            if (DrawShape == null || (DrawShape is Ellipse) != (info.Shape == ZoneShape.Ellipse))
            {
                // A remade shape keeps the fill the caller gave the old one.
                var oldFill = DrawShape?.Fill;
                switch (info.Shape)
                {
                    case ZoneShape.Rectangle:
                        DrawShape = new System.Windows.Shapes.Rectangle();
                        break;
                    case ZoneShape.Ellipse:
                        DrawShape = new Ellipse();
                        break;
                    case ZoneShape.RoundRectangle:
                        DrawShape = new System.Windows.Shapes.Rectangle();
                        break;
                }
                if (oldFill != null)
                {
                    DrawShape.Fill = oldFill;
                }
            }

            // A rectangle gets its corner radius here, zero unless the zone is a rounded rectangle.
            if (DrawShape is Rectangle)
            {
                var radius = info.Shape == ZoneShape.RoundRectangle ? (info.CornerRadius / 10000.0).InchesToDots() : 0;
                ((Rectangle)DrawShape).RadiusX = radius;
                ((Rectangle)DrawShape).RadiusY = radius;
            }

            DrawShape.StrokeThickness = 0;
            DrawShape.Width = r.Width;
            DrawShape.Height = r.Height;
        }

        public void UpdateFromPartInfo(LabelPartInfo partInfo )
        {
            UpdateFromPartInfo(partInfo, partInfo.Height);
        }

        /// <summary>
        /// Bounds for the whole label with a given height; a negative height is treated as zero.
        /// </summary>
        public void UpdateFromPartInfo(LabelPartInfo partInfo, int overrideHeight)
        {
            var r = new Rect();
            if (overrideHeight < 0)
            {
                overrideHeight = 0;
            }
            r.Y = 0;
            r.X = 0;
            r.Width = partInfo.Width;
            r.Height = overrideHeight;

            // In landscape the width and height are swapped, without any rotation.
            if (partInfo.OutputOrientation == LabelOutputOrientation.Landscape)
            {
                r.Width = overrideHeight;
                r.Height = partInfo.Width;
            }

            // Dots are computed before dividing by 10000, the reverse order of zone bounds, and
            // the result is not rounded.
            r.Y = r.Y.InchesToDots() / 10000.0;
            r.X = r.X.InchesToDots() / 10000.0;
            r.Width = r.Width.InchesToDots() / 10000.0;
            r.Height = r.Height.InchesToDots() / 10000.0;

            BoundsRect = r;

            if (DrawShape == null)
            {
                DrawShape = new System.Windows.Shapes.Rectangle();
            }

            DrawShape.StrokeThickness = 0;
            DrawShape.Width = r.Width;
            DrawShape.Height = r.Height;
            // An empty Id marks bounds that come from the part and not from a zone.
            Id = Guid.Empty;
        }
    }
}
