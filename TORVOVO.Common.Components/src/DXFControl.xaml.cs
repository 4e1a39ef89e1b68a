/*
 * WPF control that keeps a list of polylines, with parallel lists for each one's fill color, line
 * color, break flag and stroke width, plus the bounding box of all their points, and draws them
 * scaled to its render size. SetImage records the given path as the file name but fills the lists
 * with one polyline of 100 random points in a random opaque fill color, then updates the bounds
 * and invalidates the visual. WPF then calls OnRender, which runs DrawDXFControl: it paints the
 * background, maps every point from the bounding box into the control's area, and merges
 * consecutive polylines sharing a fill color into one even-odd PathGeometry per draw call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for DXFControl.xaml
    /// </summary>
    public partial class DXFControl 
    {
        /// <summary>
        /// The five lists are parallel: index i in each describes polyline i, so they must always
        /// be added to and cleared together.
        /// </summary>
        private List<Polyline> PolylineList;
        private List<Color> PolylineColorList;
        private List<Color> PolylineLineColorList;
        private List<bool> PolyPolylineBreakList;
        private List<double> PolyPolylineStrokeWidthList;

        /// <summary>
        /// Min starts at 1e9 and max at -1e9 so the first point replaces both; DrawDXFControl
        /// treats a MaxXInDXF still at -1e9 as having no data.
        /// </summary>
        private double MinXInDXF = 1e9;
        private double MinYInDXF = 1e9;
        private double MaxXInDXF = -1e9;
        private double MaxYInDXF = -1e9;
        /// <summary>
        /// Width and height of the bounding box, used as divisors when scaling points into the
        /// control.
        /// </summary>
        private double WidthXInDXF = 0;
        private double HeightYInDXF = 0;
        private Color ControlBackgroundColor;

        private string DXFFileName = "undefined";

        public DXFControl()
        {
            InitializeComponent();

            PolylineList = new List<Polyline>();
            PolylineColorList = new List<Color>();
            PolylineLineColorList = new List<Color>();
            PolyPolylineBreakList = new List<bool>();
            PolyPolylineStrokeWidthList = new List<double>();

            MinXInDXF = 1e9;
            MinYInDXF = 1e9;
            MaxXInDXF = -1e9;
            MaxYInDXF = -1e9;

            ControlBackgroundColor = Colors.Aqua;
            // The last assignment wins, so the background is white until SetBackgroundColor
            // changes it.
            ControlBackgroundColor = Colors.White;
        }


        // Required interface for TORVOVO Application
        public void SetBackgroundColor(Color pColor)
        {
            // The new color takes effect at the next render; no InvalidateVisual is issued here.
            ControlBackgroundColor = pColor;
        }

        public string GetImageFilename()
        {
            // Returns the path last passed to SetImage, or "undefined" before any call.
            return DXFFileName;
        }

        /// <summary>
        /// Stores the image path and builds a single polyline of random points,
        /// filled with a random color, that is displayed in place of the image.
        /// </summary>        
        /// <param name="imagePath"></param>
        public void SetImage(string imagePath)
        {
            Color PolyPolyLineFilledColor = Colors.Black;
            Color PolyPolyLineStrokeColor = Colors.Black;
            Polyline newPolyLine = null;
            Random rnd = new Random();


            double PolyPolyLineStrokeWidth = 1.0;//set this to the width to DRAW lines always

            DXFFileName = imagePath;

            // Clearing every list and resetting the bounds discards the previous image, so the
            // bounds reflect only the new points.
            PolylineList.Clear();
            PolylineColorList.Clear();
            PolylineLineColorList.Clear();
            PolyPolylineBreakList.Clear();
            PolyPolylineStrokeWidthList.Clear();

            MinXInDXF = 1e9;
            MinYInDXF = 1e9;
            MaxXInDXF = -1e9;
            MaxYInDXF = -1e9;

            // rnd.Next(255) gives 0..254 for each channel, so a channel never reaches 255, while
            // alpha is fully opaque.
            PolyPolyLineFilledColor = Color.FromArgb(255, (byte)rnd.Next(255), (byte)rnd.Next(255), (byte)rnd.Next(255));

            // Coordinates are whole numbers 0..99, so the bounds stay in that range; for example,
            // points spanning x 2..97 give WidthXInDXF 95.
            for (int i = 0; i < 100; i++)
            {
                double x = rnd.Next(100);
                double y = rnd.Next(100);
                var point = new Point(x, y);

                if (x < MinXInDXF)
                {
                    MinXInDXF = x;
                }
                if (x > MaxXInDXF)
                {
                    MaxXInDXF = x;
                }

                if (y < MinYInDXF)
                {
                    MinYInDXF = y;
                }
                if (y > MaxYInDXF)
                {
                    MaxYInDXF = y;
                }

                // The polyline is created on the first pass, and all 100 points go into that one
                // polyline.
                if (newPolyLine == null) {
                    newPolyLine = new Polyline();
                }
                newPolyLine.Points.Add(point);
            }

            PolylineList.Add(newPolyLine);
            PolylineColorList.Add(PolyPolyLineFilledColor);
            PolylineLineColorList.Add(PolyPolyLineStrokeColor);
            // A break flag of true forces DrawDXFControl to start a new geometry at this polyline
            // even when its color matches the previous one.
            PolyPolylineBreakList.Add(true);
            PolyPolylineStrokeWidthList.Add(PolyPolyLineStrokeWidth);

            WidthXInDXF = MaxXInDXF - MinXInDXF;
            HeightYInDXF = MaxYInDXF - MinYInDXF;

            // Requests a new render pass, which leads to OnRender and DrawDXFControl.
            this.InvalidateVisual();
        }


        /// <summary>
        /// Renders the displayed image to the DXFControl
        /// </summary>
        /// <param name="drawingContext"></param>
        public void DrawDXFControl(DrawingContext drawingContext)
        {
            // Until SetImage has run, MaxXInDXF keeps its -1e9 start value and nothing is drawn,
            // not even the background.
            if (MaxXInDXF != -1e9)
            {//if no data for display, leave it blank
                // The background rectangle starts 3 units up and left of the origin, while points
                // are scaled into a width and height reduced by 6; for example, a 200x100 control
                // maps points into 194x94.
                var destRect = new Rect(new Point(-3, -3), RenderSize);
                double destWidth = RenderSize.Width - 6;
                double destHeight = RenderSize.Height - 6;
                drawingContext.DrawRectangle(new SolidColorBrush(ControlBackgroundColor), new Pen(new SolidColorBrush(ControlBackgroundColor), 0), destRect);//set the outer box to the background color


                // Figures collect in pathFigures until a color change or a break flag flushes them
                // as one geometry; EvenOdd makes overlapping figures in the same geometry cut
                // holes in each other.
                PathFigureCollection pathFigures = new PathFigureCollection();
                PathGeometry newPathFigure = new PathGeometry();
                newPathFigure.Figures = pathFigures;
                newPathFigure.FillRule = FillRule.EvenOdd;

                Color currentColor = Colors.Black;
                Color previousColor = currentColor;

                Color currentLineColor = currentColor;

                Brush strokeBrush;
                Brush fillBrush;
                double PolyPolylineStrokeWidth;
                Pen strokePen;

                int numPolylineCount = PolylineList.Count();
                for (int iPolyline = 0; iPolyline < numPolylineCount; iPolyline++)
                {
                    var polylineItem = PolylineList[iPolyline];
                    int countPoints = polylineItem.Points.Count();
                    currentColor = PolylineColorList[iPolyline];
                    PolyPolylineStrokeWidth = PolyPolylineStrokeWidthList[iPolyline];
                    currentLineColor = PolylineLineColorList[iPolyline];
                    // A new group starts when the fill color changes or the polyline's break flag
                    // is set; at index 0 nothing has been collected yet, so no flush happens.
                    if (currentColor != previousColor || PolyPolylineBreakList[iPolyline])
                    {
                        if (iPolyline > 0)
                        {
                            // The marker color ARGB(1,2,3,4) selects a transparent fill with the
                            // current polyline's line color as stroke; any other color is used for
                            // both fill and stroke.
                            if (previousColor == Color.FromArgb(1, 2, 3, 4))
                            {
                                fillBrush = Brushes.Transparent;
                                strokeBrush = new SolidColorBrush(currentLineColor);
                            }
                            else
                            {
                                strokeBrush = new SolidColorBrush(previousColor);
                                fillBrush = new SolidColorBrush(previousColor);
                            }
                            // Pen width is forced to 0 instead of using the stored stroke width
                            // read above, so the drawn shape shows through its fill.
                            PolyPolylineStrokeWidth = 0;
                            strokePen = new Pen(strokeBrush, PolyPolylineStrokeWidth);
                            strokePen.LineJoin = PenLineJoin.Miter;
                            drawingContext.DrawGeometry(fillBrush, strokePen, newPathFigure);

                            // A fresh collection and geometry let the current polyline begin the
                            // next group.
                            pathFigures = new PathFigureCollection();
                            newPathFigure = new PathGeometry();
                            newPathFigure.Figures = pathFigures;
                            newPathFigure.FillRule = FillRule.EvenOdd;//need this for filling complex figures
                        }
                    }

                    var newPolyLineSegment = new PathFigure();
                    var PolylineSegmentList = new PathSegmentCollection();
                    newPolyLineSegment.Segments = PolylineSegmentList;
                    newPolyLineSegment.IsClosed = false;
                    // Figures in the marker color are created unfilled.
                    if (currentColor == Color.FromArgb(1, 2, 3, 4))
                    {
                        newPolyLineSegment.IsFilled = false;
                    }
                    else
                    {
                        newPolyLineSegment.IsFilled = true;
                    }
                    pathFigures.Add(newPolyLineSegment);//add this figure to the PathGeometry above

                    // Each point maps as (value - min) / extent * destination size; for example,
                    // with x bounds 2..97 and destWidth 194, x 50 maps to 48/95*194, about 98.0.
                    newPolyLineSegment.StartPoint = new Point((PolylineList[iPolyline].Points[0].X - MinXInDXF) / WidthXInDXF * destWidth,
                        (PolylineList[iPolyline].Points[0].Y - MinYInDXF) / HeightYInDXF * destHeight);

                    for (int i = 1; i < countPoints; i++)//start at 1 since we started out at 0
                    {
                        var NewSegment = new LineSegment();
                        NewSegment.Point = new Point((PolylineList[iPolyline].Points[i].X - MinXInDXF) / WidthXInDXF * destWidth,
                        (PolylineList[iPolyline].Points[i].Y - MinYInDXF) / HeightYInDXF * destHeight);
                        PolylineSegmentList.Add(NewSegment);
                    }
                    previousColor = currentColor;
                }

                // The last group is never flushed inside the loop, so it is drawn here using the
                // last polyline's colors.
                if (currentColor == Color.FromArgb(1, 2, 3, 4))
                {
                    fillBrush = Brushes.Transparent;
                    strokeBrush = new SolidColorBrush(currentLineColor);
                }
                else
                {
                    strokeBrush = new SolidColorBrush(currentColor);
                    fillBrush = new SolidColorBrush(currentColor);
                }
                PolyPolylineStrokeWidth = 0;
                strokePen = new Pen(strokeBrush, PolyPolylineStrokeWidth);
                strokePen.LineJoin = PenLineJoin.Miter;
                drawingContext.DrawGeometry(fillBrush, strokePen, newPathFigure);
            }
        }

        /// <summary>
        /// WPF calls this whenever the control renders, including after InvalidateVisual; the base
        /// rendering runs first and the polylines are drawn over it.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            DrawDXFControl(drawingContext);
        }
    }
}
