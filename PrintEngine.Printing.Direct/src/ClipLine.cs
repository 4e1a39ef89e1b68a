using System;

namespace PrintEngine.Printing.Direct
{
    using System.Drawing;

    internal static class ClipLine
   {
      /// <summary>
      /// Clips the segment to the inclusive rectangle in place using outcodes; returns false when
      /// no part of it lies inside. The start point is clipped first so the end point search runs
      /// from an in-area start.
      /// </summary>
      internal static bool Clip (ref Point sPoint, ref Point ePoint, Point clipTopLeft, Point clipBottomRight)
      {
         // Outcode bits: 0x01 left, 0x02 right, 0x04 above, 0x08 below; X and Y tests are
         // independent, so a corner region sets two bits.
         int nSPointBits = 0;
         //compute sPoint out codes bits
         if (sPoint.X < clipTopLeft.X) {
            nSPointBits |= 0x01;
         }else if (sPoint.X > clipBottomRight.X) {
            nSPointBits |= 0x02;
         }
         if (sPoint.Y < clipTopLeft.Y) {
            nSPointBits |= 0x04;
         }else if (sPoint.Y > clipBottomRight.Y) {
            nSPointBits |= 0x08;
         }
         int nEPointBits = 0;
         //compute ePoint out codes bits
         if (ePoint.X < clipTopLeft.X) {
            nEPointBits |= 0x01;
         }else if (ePoint.X > clipBottomRight.X) {
            nEPointBits |= 0x02;
         }
         if (ePoint.Y < clipTopLeft.Y) {
            nEPointBits |= 0x04;
         }else if (ePoint.Y > clipBottomRight.Y) {
            nEPointBits |= 0x08;
         }
         if (nSPointBits == 0 && nEPointBits == 0) return true; //both points inside
         // A shared bit means both ends lie beyond the same edge, so the segment cannot cross the
         // area.
         if ((nSPointBits & nEPointBits) != 0) return false; //both points on the same side outside
         //test if sPoint or ePoint are outside the clipping area
         Point intersectPoint;
         if (nSPointBits != 0) { //sPoint outside
            // If no side crossing is found for an outside start point, the whole segment is
            // rejected rather than partly drawn.
            if (!GetIntersectPoint(sPoint, ePoint, out intersectPoint, clipTopLeft, clipBottomRight))
               return false;
            sPoint = intersectPoint;
         }
         if (nEPointBits != 0) { //ePoint outside
            // Runs after sPoint has been replaced, so the end point is found on the already
            // shortened segment.
            intersectPoint = GetEndPoint(sPoint, ePoint, clipTopLeft, clipBottomRight);
            ePoint = intersectPoint;
         }
         return true;
      }

      /// <summary>
      /// Only the two rectangle sides facing the point's region are tested, walking clockwise from
      /// the side GetFirstSideToCheck picks.
      /// </summary>
      private static bool GetIntersectPoint (Point Point1, Point Point2, out Point IntersectPoint, Point clipTopLeft, Point clipBottomRight)
      {

         IntersectPoint = new Point(0, 0);
         Point point1, point2;
         int      nLastSideToTest;
         nLastSideToTest = GetFirstSideToCheck(Point1, clipTopLeft, clipBottomRight);

         //compute first clipping rectangle side to test
         nLastSideToTest = GetClipRectSidePoints(out point1, out point2, nLastSideToTest, clipTopLeft, clipBottomRight);
         //test if it intersects with the segment
         if (DoTheyIntersect(Point1, Point2, point1, point2)) {
            IntersectPoint = Intersect(Point1, Point2, point1, point2);
            return true;
         }
         //compute Next ClippingRectSide To Test
         nLastSideToTest = GetClipRectSidePoints(out point1, out point2, nLastSideToTest, clipTopLeft, clipBottomRight);
         //test if it intersects with the segment
         if (DoTheyIntersect(Point1, Point2, point1, point2)) {
            IntersectPoint = Intersect(Point1, Point2, point1, point2);
            return true;
         }
         //test for special conditions, if the segment intersect with two part of the clipping rectangle
         //it isn't detected with the other way 
         //this situation can occure if the segment is on the side of the clipping rectangle
         if ((Point2.X == clipTopLeft.X || Point2.X == clipBottomRight.X) && (Point2.Y >= clipTopLeft.Y && Point2.Y <= clipBottomRight.Y) || (Point2.Y == clipTopLeft.Y || Point2.Y == clipBottomRight.Y) && (Point2.X >= clipTopLeft.X && Point2.X <= clipBottomRight.X)) {
            IntersectPoint = Point2;
            return true;
         }
         return false;
      }
      /// <summary>
      /// Returns Point2 unchanged when its region gives no side to test or neither tested side is
      /// crossed.
      /// </summary>
      private static Point GetEndPoint(Point Point1, Point Point2, Point clipTopLeft, Point clipBottomRight)
      {
         int      nLastSideToTest;
         nLastSideToTest = GetFirstSideToCheck(Point2, clipTopLeft, clipBottomRight);
         if (nLastSideToTest != 0) {
            //compute first clipping reactangle side to test
         Point point1, point2;
            nLastSideToTest = GetClipRectSidePoints(out point1, out point2, 
                                nLastSideToTest, clipTopLeft, clipBottomRight);
            //test if it intersects with the segment
            if (DoTheyIntersect(Point1, Point2, point1, point2)) {
               return Intersect(Point1, Point2, point1, point2);
            }
            //compute next clipping reactangle side to test
            nLastSideToTest = GetClipRectSidePoints(out point1, out point2, 
                               nLastSideToTest, clipTopLeft, clipBottomRight);
            //test if it intersects with the segment
            if (DoTheyIntersect(Point1, Point2, point1, point2)) {
               return Intersect(Point1, Point2, point1, point2);
            }
         }
         return Point2;
      }
      /// <summary>
      /// Returns 1 to 4 as the first side to test (top, right, bottom, left), or 0 for the plain
      /// left, right or below regions the four tests leave uncovered.
      /// </summary>
      private static int GetFirstSideToCheck(Point Point, Point clipTopLeft, Point clipBottomRight)
      {
         int      nLastSide;
         int      nXValue, nYValue;
         nXValue = Point.X; nYValue = Point.Y;
         //check if point lies on the clipRect side
         if (nXValue == clipTopLeft.X) --nXValue;
         else if (nXValue == clipBottomRight.X) ++nXValue;
         if (nYValue == clipTopLeft.Y) --nYValue;
         else if (nYValue == clipBottomRight.Y) ++nYValue;

         //compute first clipping rectangle side to test
         if (nXValue > clipTopLeft.X     && nYValue < clipTopLeft.Y)     nLastSide = 1;     //left and up
         else if (nXValue > clipBottomRight.X && nYValue > clipTopLeft.Y) nLastSide = 2; //right and up
         else if (nXValue < clipBottomRight.X && nYValue > clipBottomRight.Y) nLastSide = 3; //right and down
         else if (nXValue < clipTopLeft.X     && nYValue < clipBottomRight.Y) nLastSide = 4; //left and down
         else nLastSide = 0;
         return nLastSide;
      }

      /// <summary>
      /// Returns the next side number clockwise, so two calls in a row give two adjacent sides;
      /// side 0 gives a zero segment.
      /// </summary>
      private static int GetClipRectSidePoints(out Point point1, out Point point2,
         int side, Point clipTopLeft, Point clipBottomRight)
      {
         //given a side number it returns corresponding end one of the rectangle sides
         //and mark the next side number
         point1 = new Point (0, 0);
         point2 = new Point (0, 0);
         switch (side) {
            case 1: //check side upper left - upper right
               point1.X = clipTopLeft.X;
               point1.Y = point2.Y = clipTopLeft.Y;
               point2.X = clipBottomRight.X;
               return 2;
            case 2: //check side top right - bottom right
               point1.Y = clipTopLeft.Y;
               point1.X =  point2.X= clipBottomRight.X;
               point2.Y = clipBottomRight.Y;
               return 3;
            case 3: //check side lower right - lower left
               point1.X = clipBottomRight.X;
               point1.Y = point2.Y = clipBottomRight.Y;
               point2.X = clipTopLeft.X;
               return 4;
            case 4: //check side lower left - upper left
               point1.Y = clipBottomRight.Y;
               point1.X = point2.X = clipTopLeft.X;
               point2.Y = clipTopLeft.Y;
               return 1;
         }
         point1.X = point1.Y = 0;
         point2.X = point2.Y = 0;
         return 0;
      }

      private static bool DoTheyIntersect(Point p1, Point p2, Point p3, Point p4)
      {
         // test if the 2 segment near intersect
         // segment 1 (p1 p2)
         // segment 2 (p3 p4)
         int ccw1, ccw2;
         //check if two segment are vertical or horizontal
         if (p1.X == p2.X && p3.Y == p4.Y)
            return true;
         if (p1.Y == p2.Y && p3.X == p4.X)
            return true;

         //the segment doesn't an intersection if the points of one segment is on the same 
         //side of the area of the other segment respect to the start point of the segment
         if ((ccw1 = CCW(p1, p2, p3) * CCW(p1, p2, p4) ) > 0)
            return false;
         if ((ccw2 = CCW(p3, p4, p1) * CCW(p3, p4, p2) ) > 0)
            return false;

         return true;
      }

      /// <summary>
      /// Assumes at least one of the two lines is vertical or horizontal, which holds for the
      /// rectangle sides passed in.
      /// </summary>
      private static Point Intersect(Point line1point1, Point line1point2,
         Point line2point1, Point line2point2)
      {
         //given 2 lines in the format
         //line1:(point1.x, point1,y) - (point2.x, point2,y)
         //line2:(line2point1.x, line2point1.y) - (line2point2.x, line2point2.y)
         //
         //return the intersect point between two of them


         //is line1 a vertical line ?
         if (line1point1.X == line1point2.X)
            return GetVerticalIntersect(line2point1, line2point2, line1point1.X);
         //is line1 a horizontal line ?
         if (line1point1.Y == line1point2.Y)
            return GetHorizontalIntersect(line2point1, line2point2, line1point1.Y);
         //is line2 a vertical line ?
         if (line2point1.X == line2point2.X)
            return GetVerticalIntersect(line1point1, line1point2, line2point1.X);
         else //line2 is an horizontal line
            return GetHorizontalIntersect(line1point1, line1point2, line2point1.Y); 
      }

      private static int CCW(Point p0, Point p1, Point p2)
      {
          // It returns a positive value if p0, p1 and p2 are arranged in a counterclockwise order,
          //a negative value if the arrangement is clockwise, and 0 if p0, p1 and p2 are collinear.
         int dx1, dx2;
         int dy1, dy2;
         dx1 = p1.X - p0.X; dx2 = p2.X - p0.X;
         dy1 = p1.Y - p0.Y; dy2 = p2.Y - p0.Y;
         // Collinear points yield -1, never 0, so touching ends still count as crossing in
         // DoTheyIntersect.
         if (dx1*dy2 <= dy1*dx2) 
            return -1;
         else 
            return +1;
      }

      private static Point GetVerticalIntersect (Point point1, Point point2, int xValue)
      {
         //given 2 points and xValue that lay on the same vertical line 
         //of the returned intersect point
         Point intersectPoint = new Point(0, 0);
         intersectPoint.X = xValue;
         if (point1.Y == point2.Y) { //horizontal line
            intersectPoint.Y = point1.Y;
            return intersectPoint;
         }
         //calculate slope
         double dSlope = CalcSlope(point1,point2);
         // Uses y = m*x + b with b = y1 - m*x1; e.g. (0,0)-(10,5), x = 4 gives y = 2.
         intersectPoint.Y = (int) Math.Round( xValue * dSlope + point1.Y - dSlope * point1.X);
         return intersectPoint;
      }

      private static Point GetHorizontalIntersect (Point point1, Point point2, int yValue)
      {
         //given 2 points and yValue that lay on the same horizontal line 
         //of the returned intersect point
         Point intersectPoint = new Point(0, 0);
         intersectPoint.Y = yValue;
         //calculate slope
         double dSlope = CalcSlope(point1,point2);
         // CalcSlope returns 0 for vertical lines too, so a zero slope here is handled as vertical
         // to avoid dividing by it.
         if ((point1.X == point2.X) || (dSlope == 0)) {   //vertical line
            intersectPoint.X = point1.X;
            return intersectPoint;
         }
         // Solves x = (y - y1 + m*x1) / m; e.g. (0,0)-(10,5), y = 2 gives x = 4.
         intersectPoint.X = (int) Math.Round(((double) yValue - (double) point1.Y + dSlope * point1.X) / dSlope);
         return intersectPoint;
      }

      /// <summary>
      /// Returns 0 for both horizontal and vertical lines; callers check those cases themselves.
      /// </summary>
      private static double CalcSlope(Point point1, Point point2)
      {
         //computes slope
         if (point1.Y == point2.Y) //horizontal line
            return 0;
         if (point1.X == point2.X) //vertical line
            return 0;
         return ((double) (point2.Y - point1.Y))/((double) (point2.X - point1.X));
      }

   }
}
