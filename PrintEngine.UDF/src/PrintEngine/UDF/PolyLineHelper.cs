/*
 * Builds WPF point lists that approximate shapes for drawing, and supplies the plane geometry
 * those shapes need. Circles, ellipses, quadrant arcs, rounded rectangles and three-point arcs all
 * go through MakeArc. MakeArc puts 0 degrees straight up from the center, with angles growing
 * clockwise on a y-down surface. Arrowheads are built by PointOnLine and PointPerpendicularToLine,
 * which stretch or turn a segment through PercentagePointOnLine. The curve helpers share one
 * search: running segment lengths scanned for the first that reaches a fraction of the total. The
 * class keeps no state, so calls may come in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace PrintEngine.UDF
{
    public static class PolyLineHelper
    {
        /// <summary>
        /// Creates a list of points defining an arc.
        /// </summary>
        /// <param name="centerPoint">The center of the arc</param>
        /// <param name="radius">The radius of the arc</param>
        /// <param name="startDegree">The arc starting angle</param>
        /// <param name="endDegree">The arc ending angle</param>
        /// <param name="ratio">The X to Y ratio. &gt; 1.0 if rectangle bounds X larger than Y, &lt; 1.0 if rectangle bounds Y larger than X</param>
        /// <param name="degreeIncrement">The amount of degrees between two arc points</param>
        /// <returns></returns>
        public static IList<Point> MakeArc(Point centerPoint, double radius, double startDegree, double endDegree, double ratio, double degreeIncrement)
        {
            var arc = new List<Point>();

            // degreeCount is the number of increments in the span and may be fractional; a start
            // above the end is measured forward through 360, so 350 to 10 with increment 1 gives
            // 20.
            double degreeCount = GetDegreeCount(startDegree, endDegree, degreeIncrement);

            // The count is truncated and the loop is inclusive, so count+1 points are produced at
            // startDegree, startDegree+increment and so on; 0 to 90 by 1 gives 91 points ending
            // exactly at 90.
            AddPointsToArcPolyline(startDegree, degreeIncrement, (int)degreeCount, centerPoint, ratio, radius, arc);

            // The exact end angle is appended when degreeCount modulo degreeIncrement is nonzero;
            // with increment 1 that means a fractional span, e.g. 0 to 90.5 gives 90.5, the loop
            // stops at 90 and this adds 90.5.
            if ((degreeCount % degreeIncrement) != 0)
            {
                AddPointToArcPolyline(centerPoint, endDegree, ratio, radius, arc);
            }

            return arc;
        }

        /// <summary>
        /// Same sampling as MakeArc but the end angle is never appended, so the arc stops at the
        /// last whole increment: 0 to 10 by 3 gives count 3.33, truncated to 3, and points at 0, 3,
        /// 6 and 9.
        /// </summary>
        public static IList<Point> MakeArcFromCompleteDegreeIncrements(Point centerPoint, double radius, double startDegree, double endDegree, double ratio, double degreeIncrement)
        {
            var arc = new List<Point>();

            double degreeCount = GetDegreeCount(startDegree, endDegree, degreeIncrement);

            AddPointsToArcPolyline(startDegree, degreeIncrement, (int)degreeCount, centerPoint, ratio, radius, arc);

            return arc;
        }

        /// <summary>
        /// Span from startDegree forward to endDegree, in units of degreeIncrement; start 300 and
        /// end 60 wrap to 120 degrees, and equal angles give 0, which still yields one point in the
        /// caller's inclusive loop.
        /// </summary>
        private static double GetDegreeCount(double startDegree, double endDegree, double degreeIncrement)
        {
            double degrees;

            if (startDegree > endDegree)
            {
                degrees = 360 - (startDegree - endDegree);
            }
            else
            {
                degrees = endDegree - startDegree;
            }

            return degrees / degreeIncrement;
        }

        /// <summary>
        /// Angle 0 lies directly above the center and 90 to its right, because X adds the sine and
        /// Y subtracts the cosine on a y-down surface. Only X is scaled by ratio, so the horizontal
        /// semi-axis is ratio*radius. Point is a struct, so centerPoint is a copy and moving it
        /// leaves the caller's center unchanged.
        /// </summary>
        private static void AddPointToArcPolyline(Point centerPoint, double degree, double ratio, double radius, ICollection<Point> polyLine)
        {
            centerPoint.X += Math.Sin((degree * Math.PI) / 180) * ratio * radius;
            centerPoint.Y -= Math.Cos((degree * Math.PI) / 180) * radius;

            polyLine.Add(centerPoint);
        }

        /// <summary>
        /// Adds incrementationCount+1 points because the loop bound is inclusive; angles past 360
        /// are folded back by modulo, while exactly 360 is kept and gives the same sine and cosine
        /// as 0.
        /// </summary>
        private static void AddPointsToArcPolyline(double startDegree, double degreeIncrement, int incrementationCount, Point centerPoint, double ratio, double radius, ICollection<Point> polyLine)
        {
            double currentDegree = startDegree;

            for (double i = 0; i <= incrementationCount; i++)
            {
                AddPointToArcPolyline(centerPoint, currentDegree, ratio, radius, polyLine);

                currentDegree += degreeIncrement;
                if (currentDegree > 360)
                {
                    currentDegree %= 360;
                }
            }
        }

        /// <summary>
        /// Returns corners pt1, p2, p3, p4 through the integer PointOnLine overload, so lengths are
        /// truncated and positions snap to whole percentages. pt1 and pt2 must be at least one unit
        /// apart, since the truncated length is the divisor there.
        /// </summary>
        public static IList<Point> MakeArrowhead(Point pt1, Point pt2, int width, int height)
        {
            //Arrowhead will be a polygon defined by these 4 points
            //            pt1 -> p1          p3   <- pt1' point perpendicular to pt1pt2 returned on MakeArrowheadPoints
            //            |   ------------   |
            // returned   | p4            p2 | <- pt1' point on line returned by MakeArrowheadPoints
            //  from off  -                  -
            //            pt2
            //            | pt1'
            //            |/
            //            p7
            //           /|
            //         /  |
            //       /    +p5
            //      +p8      \
            //               | \
            //               |  \ 
            //                +---+p6
            //                pt3
            int x = 0;
            Point tempPt;
            List<Point> points = new List<Point>();

            points.Add(pt1);
            //get point p2 that is the width minus width "dist" from pt1 on the line
            x = width;
            // PointOnLine extends past its second argument, so this lands width units beyond pt1
            // on the side away from pt2; the call below mirrors it past pt2.
            tempPt = PointOnLine(pt2, pt1, x);
            points.Add(tempPt);

            //get point p3 that is a height "dist" from pt1 perpendicular to the line
            Point middlePt = Midpoint(pt1, pt2);
            // The apex is found by pushing height units past the midpoint along pt2 to midpoint
            // and turning that offset a quarter about the midpoint, so it sits height away from
            // the line.
            tempPt = PointPerpendicularToLine(pt2, middlePt, height);
            points.Add(tempPt);

            //get point p4 that is the width minus width "dist" from pt1 on the line
            x = width;
            tempPt = PointOnLine(pt1, pt2, x);
            points.Add(tempPt);

            return points;
        }

        /// <summary>
        /// Like MakeArrowhead but in doubles, with a base of exactly width. Example: pt1 (0,0), pt2
        /// (1,0), width 9, height h give dist 4, p2 (-4,0), apex (0.5,-h) and p4 (5,0), so the base
        /// spans 9.
        /// </summary>
        public static IList<Point> CreateArrowHead(Point pt1, Point pt2, double width, double height)
        {
            //Arrowhead will be a polygon defined by these 4 points
            //            pt1 -> p1          p3   <- pt1' point perpendicular to pt1pt2 returned on MakeArrowheadPoints
            //            |   ------------   |
            // returned   | p4            p2 | <- pt1' point on line returned by MakeArrowheadPoints
            //  from off  -                  -
            //            pt2
            //            | pt1'
            //            |/
            //            p7
            //           /|
            //         /  |
            //       /    +p5
            //      +p8      \
            //               | \
            //               |  \ 
            //                +---+p6
            //                pt3
            Point tempPt;
            List<Point> points = new List<Point>();

            points.Add(pt1);
            //get point p2 that is the width minus width "dist" from pt1 on the line
            //the reason because pt2 is always 1 pixel from pt1 on the line
            var dist = (width - DistanceBetweenPoints(pt1, pt2)) / 2;
            tempPt = PointOnLine(pt2, pt1, dist);

            //get point p3 that is a height "dist" from pt1 perpendicular to the line
            Point middlePt = Midpoint(pt1, pt2);
            points.Add(tempPt);
            tempPt = PointPerpendicularToLine(pt2, middlePt, height);
            points.Add(tempPt);

            //get point p4 that is the width minus width "dist" from pt1 on the line
            tempPt = PointOnLine(pt1, pt2, dist);
            points.Add(tempPt);

            return points;
        }

        /// <summary>
        /// The circle sits at the top-left of bounds. Its radius is half the shorter side and its
        /// center is radius in from Left and Top, so a 100x60 rect gives radius 30 centered at
        /// (Left+30, Top+30).
        /// </summary>
        public static PolyLine MakeCircle(Rect bounds)
        {
            var circle = new PolyLine();
            double radius;
            if (bounds.Height < bounds.Width)
                radius = bounds.Height / 2;
            else
                radius = bounds.Width / 2;

            double xCoord = (bounds.Left) + radius;
            double yCoord = (bounds.Top) + radius;
            Point centerPoint = new Point(xCoord, yCoord);

            // Angles 0 to 359 by 1 give 360 points with no repeat of the start, and the shape is
            // marked Closed instead; the cast holds because MakeArc builds a List.
            circle.Points = (List<Point>)MakeArc(centerPoint, radius, 0, 359, 1, 1);
            circle.Filled = false;
            circle.Closed = true;
            circle.Thickness = 0.01;

            PolyLine result;
            // Any NaN coordinate, as NaN bounds produce, replaces the shape with a bare PolyLine
            // holding only bounds.Location.
            bool hasNan = circle.Points.Any(x => double.IsNaN(x.X) || double.IsNaN(x.Y));
            if (!hasNan)
            {
                result = circle;
            }
            else
            {
                result = new PolyLine();
                result.Points.Add(bounds.Location);
            }

            return result;
        }

        /// <summary>
        /// Fills the whole bounds: radius is half the height and ratio Width/Height stretches X, so
        /// a 200x100 rect gives radius 50 and ratio 2, reaching 100 either side of the center. A
        /// zero height multiplies an infinite ratio by a zero radius, giving NaN and the
        /// single-point fallback. Unlike MakeCircle the result is not marked Closed.
        /// </summary>
        public static PolyLine MakeEllipse(Rect bounds)
        {
            var ellipse = new PolyLine();
            double radius = bounds.Height / 2;
            double xCoord = bounds.Left + (bounds.Width / 2);
            double yCoord = bounds.Top + (bounds.Height / 2);
            var centerPoint = new Point(xCoord, yCoord);

            ellipse.Points = (List<Point>)MakeArc(centerPoint, radius, 0, 359, bounds.Width / bounds.Height, 1);
            ellipse.Filled = false;

            PolyLine result;
            bool hasNan = ellipse.Points.Any(x => double.IsNaN(x.X) || double.IsNaN(x.Y));
            if (!hasNan)
            {
                result = ellipse;
            }
            else
            {
                result = new PolyLine();
                result.Points.Add(bounds.Location);
            }

            return result;
        }

        /// <summary>
        /// Draws one quarter of the ellipse MakeEllipse would draw, with the same radius and ratio.
        /// With MakeArc's angles (0 up, 90 right, 180 down, 270 left), quadrant 1 is upper-right, 2
        /// upper-left, 3 lower-left, and 4 or any other value lower-right.
        /// </summary>
        public static PolyLine MakeArcByEllipseInQuadrant(Rect bounds, byte quadrant)
        {
            var ellipse = new PolyLine();
            double radius = bounds.Height / 2;
            double xCoord = bounds.Left + (bounds.Width / 2);
            double yCoord = bounds.Top + (bounds.Height / 2);
            var centerPoint = new Point(xCoord, yCoord);
            double startDegree;
            double endDegree;

            switch (quadrant)
            {
                case 1:
                    startDegree = 0;
                    endDegree = 90;
                    break;

                case 2:
                    // Using 360 rather than 0 keeps start below end, so GetDegreeCount measures 90
                    // directly.
                    startDegree = 270;
                    endDegree = 360;
                    break;

                case 3:
                    startDegree = 180;
                    endDegree = 270;
                    break;

                default:
                    startDegree = 90;
                    endDegree = 180;
                    break;
            }

            ellipse.Points = (List<Point>)MakeArc(centerPoint, radius, startDegree, endDegree, bounds.Width / bounds.Height, 1);
            ellipse.Filled = false;

            PolyLine result;
            bool hasNan = ellipse.Points.Any(x => double.IsNaN(x.X) || double.IsNaN(x.Y));
            if (!hasNan)
            {
                result = ellipse;
            }
            else
            {
                result = new PolyLine();
                result.Points.Add(bounds.Location);
            }

            return result;
        }

        /// <summary>
        /// Traces the outline clockwise on screen. Each corner is a quarter arc, joined by the
        /// tangent points of the straight edges. The final point (Left, Top+radius) equals the
        /// first arc's start at 270 degrees, so the path ends where it began.
        /// </summary>
        public static PolyLine MakeRoundedRectangle(Rect bounds, double roundCornerRadius)
        {
            // greaterSide holds the shorter side (Math.Min), and the corner radius is capped at
            // half of it so opposite corners cannot overlap; a 40x100 rect asked for radius 30
            // uses 20.
            double greaterSide = Math.Min(bounds.Height, bounds.Width);
            double radius = (greaterSide / 2) < roundCornerRadius ? greaterSide / 2 : roundCornerRadius;
            PolyLine polyLine = new PolyLine();

            polyLine.Points.AddRange(MakeArc(new Point(bounds.Left + radius, bounds.Top + radius), radius, 270, 360, 1, 1));
            polyLine.Points.Add(new Point(bounds.Left + radius, bounds.Top));
            polyLine.Points.Add(new Point(bounds.Left + bounds.Width - radius, bounds.Top));
            polyLine.Points.AddRange(MakeArc(new Point(bounds.Left + bounds.Width - radius, bounds.Top + radius), radius, 0, 90, 1, 1));
            polyLine.Points.Add(new Point(bounds.Left + bounds.Width, bounds.Top + radius));
            polyLine.Points.Add(new Point(bounds.Left + bounds.Width, bounds.Top + bounds.Height - radius));
            polyLine.Points.AddRange(MakeArc(new Point(bounds.Left + bounds.Width - radius, bounds.Top + bounds.Height - radius), radius, 90, 180, 1, 1));
            polyLine.Points.Add(new Point(bounds.Left + bounds.Width - radius, bounds.Top + bounds.Height));
            polyLine.Points.Add(new Point(bounds.Left + radius, bounds.Top + bounds.Height));
            polyLine.Points.AddRange(MakeArc(new Point(bounds.Left + radius, bounds.Top + bounds.Height - radius), radius, 180, 270, 1, 1));
            polyLine.Points.Add(new Point(bounds.Left, bounds.Top + bounds.Height - radius));
            polyLine.Points.Add(new Point(bounds.Left, bounds.Top + radius));

            polyLine.Filled = false;

            return polyLine;
        }

        //returns point on line only in the pixels we want
        public static Point PointOnLine(Point pt1, Point pt2, int dist)
        {
            // Stretches pt1 to pt2 to (length+dist)/length of itself, landing dist past pt2, or
            // short of it for negative dist. The length is truncated to int and the percentage
            // rounded, so length 10 with dist 3 gives 130, i.e. pt1 + 1.3*(pt2-pt1); short
            // segments snap coarsely.
            Point pt =  new Point();
            double totDist = SegmentLength(pt1, pt2) + dist;
            double origDist = SegmentLength(pt1, pt2);
            var percentage = (int)Math.Round(totDist / origDist * 100);
            pt = PercentagePointOnLine(pt1, pt2, percentage);

            return pt;
        }

        //more precise method of returning a point on a line
        public static Point PointOnLine(Point pt1, Point pt2, double dist)
        {
            // Same stretch without rounding: length 2 with dist 0.5 gives 125 percent; pt1 and pt2
            // must differ for the percentage to be finite.
            Point pt = new Point();
            double totDist = SegmentLengthFloat(pt1, pt2) + dist;
            double origDist = SegmentLengthFloat(pt1, pt2);
            double percentage = totDist / origDist * 100;
            pt = PercentagePointOnLine(pt1, pt2, percentage);

            return pt;
        }

        public static double DistanceBetweenPoints(Point pt1, Point pt2)
        {
            // Euclidean distance, the same value SegmentLengthFloat returns.
            return Math.Sqrt(Math.Pow(pt1.X - pt2.X, 2) + Math.Pow(pt1.Y - pt2.Y, 2));
        }

        public static Point PointPerpendicularToLine(Point pt1, Point pt2, double dist)
        {
            // Finds the point dist past pt2 along pt1 to pt2, then turns that offset a quarter
            // about pt2 by (dx, dy) to (-dy, dx), clockwise on a y-down surface. Example: pt1
            // (0,0), pt2 (10,0) and dist 5 give temp (15,0) and result (10,5).
            Point pt = new Point();
            double x, y;
            Point temp = new Point();
            temp = PointOnLine(pt1, pt2, dist);

            x = pt2.X - (temp.Y - pt2.Y);
            y = pt2.Y + (temp.X - pt2.X);

            pt.X = x;
            pt.Y = y;

            return pt;
        }

        public static Point Midpoint(Point pt1, Point pt2)
        {
            Point pt = new Point();

            pt.X = ((pt2.X - pt1.X) * .5) + pt1.X;
            pt.Y = ((pt2.Y - pt1.Y) * .5) + pt1.Y;

            return pt;
        }

        private static Point PercentagePointOnLine(Point pt1, Point pt2, int percentage)
        {
            // Interpolates for 0 to 100 and extrapolates past pt2 above 100, which PointOnLine
            // relies on; the double product is formed before dividing, so the int percentage
            // causes no integer division.
            Point pt = new Point();

            pt.X = ((pt2.X - pt1.X) * percentage / 100) + pt1.X;
            pt.Y = ((pt2.Y - pt1.Y) * percentage / 100) + pt1.Y;

            return pt;
        }

        public static Point PercentagePointOnLine(Point pt1, Point pt2, double percentage)
        {
            Point pt = new Point();

            pt.X = ((pt2.X - pt1.X) * percentage / 100) + pt1.X;
            pt.Y = ((pt2.Y - pt1.Y) * percentage / 100) + pt1.Y;

            return pt;
        }

        public static int SegmentLength(Point pt1, Point pt2)
        {
            int length;
            double a = Math.Pow(pt1.X - pt2.X, 2.0);
            double b = Math.Pow(pt1.Y - pt2.Y, 2.0);

            // Truncates toward zero: a 3-4-5 triangle gives 5, but a length of 9.9 gives 9.
            length = (int)Math.Sqrt(a + b);

            return length;
        }

        public static double SegmentLengthFloat(Point pt1, Point pt2)
        {
            double length;
            double a = Math.Pow(pt1.X - pt2.X, 2.0);
            double b = Math.Pow(pt1.Y - pt2.Y, 2.0);

            length = Math.Sqrt(a + b);

            return length;
        }

        // rotates polyline. angles are in degrees from 0 to 360. center to point expected.
        public static IList<Point> RotatePolyLine(IList<Point> polyLine, Point rotateCenter, int rotateAngle)
        {
            // Applies the standard rotation matrix about rotateCenter. With y down, a positive
            // angle turns points clockwise on screen, e.g. (10,0) about the origin by 90 becomes
            // (0,10). Rotated offsets go through float and are rounded to whole numbers before the
            // center is added back, so only a fractional center keeps fractions.
            IList<Point> pts = new List<Point>();
            double angle = 2 * Math.PI;
            double angleInRadiens = (angle * rotateAngle) / 360;
            Point pt, centered;

            for (int i = 0; i < polyLine.Count; i++)
            {
                centered = new Point(polyLine[i].X - rotateCenter.X, polyLine[i].Y - rotateCenter.Y);
                pt = new Point();

                pt.X = (int)Math.Round((float)centered.X *
                            Math.Cos(angleInRadiens) -
                            (float)centered.Y *
                             Math.Sin(angleInRadiens));

                pt.Y = (int)Math.Round((float)centered.X *
                            Math.Sin(angleInRadiens) +
                            (float)centered.Y *
                            Math.Cos(angleInRadiens));

                pt.X += rotateCenter.X;
                pt.Y += rotateCenter.Y;
                pts.Add(pt);
            }

            return pts;
        }

        /// <summary>Creates a list of points describing a bezier curve from the four specified control points.</summary>
        /// <param name="startPoint">the starting point (the end of the previous curve)</param>
        /// <param name="controlPoint1">the first control point (0-100%)</param>
        /// <param name="controlPoint2">the second control point (0-100%)</param>
        /// <param name="endPoint">the end point of the bezier curve</param>
        public static IList<Point> MakeBezier(Point startPoint, Point controlPoint1, Point controlPoint2, Point endPoint)
        {
            IList<Point> points = new List<Point>();

            // WPF flattens the cubic curve into straight pieces with a relative tolerance of
            // 0.001; the flattened start point comes first, then every vertex of its LineSegment
            // and PolyLineSegment pieces in order, and other segment kinds are skipped.
            var bezierSegment = new BezierSegment(controlPoint1, controlPoint2, endPoint, true);
            PathSegmentCollection pathSegmentCollection = new PathSegmentCollection();
            pathSegmentCollection.Add(bezierSegment);
            PathFigure pathFigure = new PathFigure(startPoint, pathSegmentCollection, false);
            PathFigure flatenedBezier = pathFigure.GetFlattenedPathFigure(0.001, ToleranceType.Relative);
            points.Clear();
            points.Add(flatenedBezier.StartPoint);

            foreach (var item in flatenedBezier.Segments)
            {
                var line = item as LineSegment;
                if (line != null)
                {
                    points.Add(line.Point);
                }
                else
                {
                    var flatLine = item as PolyLineSegment;
                    if (flatLine != null)
                    {
                        for (int i = 0; i < flatLine.Points.Count; i++)
                            points.Add(flatLine.Points[i]);
                    }
                }
            }

            return points;
        }

        // returns intersection point of both lines.
        public static int LineLineIntersection(Point pt1, Point pt2, Point pt3, Point pt4, out Point intersection)
        {

            // Intersects the infinite lines through pt1-pt2 and pt3-pt4, not the segments, so the
            // point may lie outside both. Returns 0 with intersection set, or 1 with it left at
            // (0,0). Example: (0,0)-(1,1) and (0,1)-(1,0) give slopes 1 and -1, intercepts 0 and
            // 1, and x = (1-0)/(1+1) = 0.5, y = 0.5.
            intersection = new Point(0.0, 0.0);
            double x;
            double y;
            double slopeM1 = 0;
            double slopeM2 = 0;
            double constB1 = 0;
            double constB2 = 0;
            bool isSlopeInf1 = false;
            bool isSlopeInf2 = false;
            if ((pt1.X == pt2.X && pt1.Y == pt2.Y) ||
                (pt3.X == pt4.X && pt3.Y == pt4.Y)) // needs two points on each line
                return 1;

            if (pt2.X == pt1.X) // inifninte slope
            {
                isSlopeInf1 = true;
            }
            if (pt4.X == pt3.X) // inifninte slope
            {
                isSlopeInf2 = true;
            }

            // Two vertical lines are parallel or the same line, so neither case has a single
            // crossing.
            if (isSlopeInf1 && isSlopeInf2) // both are infinite and never cross
                return 1;
            
            // calculate the line parameters, y = mx + b
            if (!isSlopeInf1)
            {
                slopeM1 = (pt2.Y - pt1.Y) / (pt2.X - pt1.X);
                constB1 = pt1.Y - slopeM1 * pt1.X;
            }
            if (!isSlopeInf2)
            {
                slopeM2 = (pt4.Y - pt3.Y) / (pt4.X - pt3.X);
                constB2 = pt3.Y - slopeM2 * pt3.X;
            }

            // If slope-mark m of both the lines is same, then the lines are parallel
            if (!isSlopeInf1 && !isSlopeInf2 && slopeM1 == slopeM2)
                return 1;

            // find intersection
            if (!isSlopeInf1 && !isSlopeInf2)
            {
                x = (constB2 - constB1) / (slopeM1 - slopeM2);
                y = slopeM1 * x + constB1;
            }
            else if (isSlopeInf1) // line1 is vertical
            {
                // With one vertical line, x is that line's X and y comes from the other line's
                // equation.
                x = pt1.X;
                y = slopeM2 * x + constB2;
            }
            else // line2 is vertical
            {
                x = pt3.X;
                y = slopeM1 * x + constB1;
            }
            
            // return intersection result
            intersection = new Point(x, y);
            return 0;
        }

        // Return 0 if OK, otherwise -1(collinear), -2(coincided), -3(line)
        public static int ArcFrom3Points(Point pt1, Point pt2, Point pt3,
            out Point center, out double radius, out IList<Point> outPoints)
        {
            // Fits the circle through the three points and returns its arc from pt1 through pt2 to
            // pt3. The result is LineLineIntersection's code: 0 on success, 1 for collinear points
            // or a repeated pt1/pt2 or pt2/pt3, leaving center (0,0), radius 0 and outPoints null.
            Point[] ptArray = new Point[3] { pt1, pt2, pt3 };

            outPoints = null;
            radius = 0;
            center = new Point(0.0, 0.0);

            // if three points are different(DragPoint datafill case), we need to modify tht final point
            IList<Point> arc = null;
            // make 2 lines with 3 points
            Point pt12 = new Point((pt2.X - pt1.X) * .5 + pt1.X, (pt2.Y - pt1.Y) * .5 + pt1.Y);
            // Each perpendicular bisector is given by the chord midpoint and that midpoint plus
            // the chord direction turned a quarter, so the two bisectors meet at the circle's
            // center.
            Point pt12y0 = new Point(pt12.X - (pt2.Y - pt1.Y), pt12.Y + (pt2.X - pt1.X));
            Point pt23 = new Point((pt3.X - pt2.X) * .5 + pt2.X, (pt3.Y - pt2.Y) * .5 + pt2.Y);
            Point pt23y0 = new Point(pt23.X - (pt3.Y - pt2.Y), pt23.Y + (pt3.X - pt2.X));

            // check center which is intersect point of two lines
            Point ptCenter;
            int ret = LineLineIntersection(pt12, pt12y0, pt23, pt23y0, out ptCenter);
            if (ret == 0)
            {
                // half arc
                radius = Math.Sqrt(Math.Pow(ptCenter.X - pt1.X, 2) + Math.Pow(ptCenter.Y - pt1.Y, 2));
                center = ptCenter;

                double startAngle, endAngle;

                // check order of 3 point(clock wise or counter clock wise).
                double[] angle = new double[3];
                for (int i = 0; i < 3; i++)
                {
                    // Adding 90 to Atan2 in y-down coordinates matches MakeArc, with up as 0 and
                    // clockwise increasing; in the example pt1, pt2 and pt3 get 0, 90 and 180.
                    angle[i] = 90.0 + Math.Atan2(
                        ptArray[i].Y - ptCenter.Y, ptArray[i].X - ptCenter.X) * 180.0 / Math.PI;
                }

                // Atan2 plus 90 lies in (-90, 270], so these adjustments bring every angle into
                // [0, 360).
                if (angle[0] < 0.0)
                    angle[0] += 360.0;
                if (angle[1] < 0.0)
                    angle[1] += 360.0;
                if (angle[2] < 0.0)
                    angle[2] += 360.0;

                if (angle[0] >= 360.0)
                    angle[0] -= 360.0;
                if (angle[1] >= 360.0)
                    angle[1] -= 360.0;
                if (angle[2] >= 360.0)
                    angle[2] -= 360.0;

                // isClockWise becomes true when sweeping forward from pt1 (increasing angle,
                // wrapping at 360) meets pt2 before pt3. Angles 300, 350, 20 wrap and give true;
                // 0, 200, 100 give false, since the forward sweep meets pt3 first.
                bool isClockWise = true;
                if (angle[0] < angle[1]) // normal case
                {
                    if (angle[1] < angle[2]) // counter clock-wise
                        isClockWise = true;
                    else
                    {
                        if (angle[2] > angle[0] && angle[1] > angle[0])
                            isClockWise = false;
                        else
                            isClockWise = true;
                    }
                }
                else
                {
                    if (angle[1] > angle[2]) // clock wise
                        isClockWise = false;
                    else
                    {
                        if (angle[2] < angle[0] && angle[1] < angle[0])
                            isClockWise = true;
                        else
                            isClockWise = false;
                    }
                }

                // The opposite-direction arc is generated as the forward arc from pt3 to pt1,
                // which covers the same points.
                if (isClockWise)
                {
                    startAngle = angle[0];
                    endAngle = angle[2];
                }
                else
                {
                    startAngle = angle[2];
                    endAngle = angle[0];
                }

                arc = MakeArc(ptCenter, radius, startAngle, endAngle, 1, 1);

                // arc points' order has to be <start angle> -> <end angle>
                outPoints = new List<Point>();
                // Reversing that forward arc restores pt1-to-pt3 order, so in both cases outPoints
                // start at pt1's angle and end at pt3's.
                if (isClockWise)
                {
                    for (int i = 0; i < arc.Count; i++)
                        outPoints.Add(arc[i]);
                }
                else
                {
                    for (int i = arc.Count - 1; i >= 0; i--)
                        outPoints.Add(arc[i]);
                }
            }

            return ret;
        }

        // calculate the coordinates of the point which is n percent of the line from point1 to point2
        public static Point PercentagePointOnCurve(IList<Point> curvPts, double percentageOfLength)
        {
            // percentageOfLength is a fraction from 0 to 1; values at or beyond either end clamp
            // to the first or last point, and an empty list gives (0,0).
            if (curvPts.Count == 0)
                return new Point(0, 0);

            if (curvPts.Count == 1)
                return curvPts[0];

            if (percentageOfLength <= 0.0)
                return curvPts[0];

            if (percentageOfLength >= 1.0)
                return curvPts[curvPts.Count - 1];

            Point pt = curvPts[0];

            int n = curvPts.Count;
            int i;

            // calculate the entire length
            double[] segmentLength = new double[n - 1];
            // segmentLength holds running totals: entry i is the length from the first point to
            // point i+1.
            double entireLength = SegmentLengthFloat(curvPts[0], curvPts[1]);
            segmentLength[0] = entireLength;
            for (i = 1; i < n - 1; i++)
            {
                entireLength += SegmentLengthFloat(curvPts[i], curvPts[i + 1]);
                segmentLength[i] = entireLength;
            }

            // find the point
            double distance = entireLength * percentageOfLength;
            bool bFound = false;
            for (i = 0; i < segmentLength.Length; i++)
            {
                // The first running total that reaches the target picks segment i; a target
                // exactly on a vertex picks the earlier segment.
                if ((distance - segmentLength[i]) <= 0.0)
                {
                    bFound = true;
                    break;
                }
            }

            // build poiont
            if (bFound)
            {
                double length = 0.0;
                if (i == 0)
                    length = segmentLength[0];
                else
                    length = (segmentLength[i] - segmentLength[i - 1]);

                // Interpolates within segment i. Example: points (0,0), (10,0), (10,10) at 0.75
                // give totals [10, 20], distance 15, i = 1, length 10 and 100*(1 - 5/10) = 50
                // percent, so (10,5). If no total reaches the distance, pt keeps the first point.
                pt = PercentagePointOnLine(curvPts[i], curvPts[i + 1],
                    (1.0 - ((segmentLength[i] - distance) / length)) * 100.0);
            }

            return pt;
        }

        public static double CurveLength(IList<Point> curv)
        {
            // Sum of segment lengths; fewer than two points give 0.
            double len = 0.0;
            for (int i = 1; i < curv.Count; i++)
                len += SegmentLengthFloat(curv[i - 1], curv[i]);

            return len;
        }

        // calculate the index of segment which contains the given point
        // start from 0 -> last segment
        public static int SegmentIndexOnCurve(IList<Point> curvPts, double percentage)
        {
            // Returns i for the segment curvPts[i] to curvPts[i+1] holding the fraction, with the
            // same running-total search as PercentagePointOnCurve. Empty input gives -1, one point
            // 0, and fractions at or past 1 give Count-2. With the three points above, 0.5 gives
            // 0, since distance 10 equals the first total, and 0.75 gives 1.
            if (curvPts.Count == 0)
                return -1;

            if (curvPts.Count == 1)
                return 0;

            if (percentage <= 0.0)
                return 0;

            if (percentage >= 1.0)
                return curvPts.Count - 2;

            Point pt = curvPts[0];

            int n = curvPts.Count;
            int i;

            // calculate the entire length
            double[] segmentLength = new double[n - 1];
            double entireLength = 0;
            for (i = 0; i < n - 1; i++)
            {
                entireLength += SegmentLengthFloat(curvPts[i], curvPts[i + 1]);
                segmentLength[i] = entireLength;
            }

            // find the point
            double distance = entireLength * percentage;
            bool bFound = false;
            for (i = 0; i < segmentLength.Length; i++)
            {
                if ((distance - segmentLength[i]) <= 0.0)
                {
                    bFound = true;
                    break;
                }
            }

            if (bFound)
            {
				return i;
            }

            // When no running total reaches the distance, the last segment is used.
            return curvPts.Count - 2;
        }

        // calculate tangent on the point of curve
        // percentage is 0 - 1
        public static Vector TangentOnCurve(IList<Point> curvPts, double percentage)
        {
            // return default vector
            Vector v = new Vector(1.0, 0.0);

            // Fewer than two points, or an index outside the segments, yield the default direction
            // (1,0).
            if (curvPts.Count < 2)
                return v;

            int index = SegmentIndexOnCurve(curvPts, percentage);
            if (index < 0 || index > (curvPts.Count - 2))
                return v;

            // Atan2 followed by Cos and Sin normalizes the segment direction to unit length; a
            // segment from (10,0) to (10,10) gives about (0,1).
            double tan = Math.Atan2(
                curvPts[index + 1].Y - curvPts[index].Y, curvPts[index + 1].X - curvPts[index].X);
            double x = Math.Cos(tan);
            double y = Math.Sin(tan);

            return new Vector(x, y);
        }
    }
}
