/*
 * Bends each polyline of a shape in place so that its vertical extent follows two curves, keeping
 * each point's X and mapping its Y from the bounds height onto the gap between the curves at that
 * X.
 */
using System.Collections.Generic;
using System.Windows;
using PrintEngine.UDF;

namespace PrintEngine.BuildUDF
{
    public static class PolyPolyLineHelper
    {
        public static void WarpTo2Curves(PolyPolyLineEntity polyPoly,
            IList<Point> topCurve, IList<Point> bottomCurve, Rect bounds)
        {
            double rotatedShapeHeight = bounds.Height;
            for (int i1 = 0; i1 < polyPoly.PolyLines.Count; i1++)
            {//foreach polyline
                PolyLine polyLine = polyPoly.PolyLines[i1];
                List<Point> newPoints = new List<Point>();
                for (int i2 = 0; i2 < polyLine.Points.Count; i2++)
                {//foreach point
                    double pX = polyLine.Points[i2].X;
                    double topCurveY = TextArtHelper.FindYatX(topCurve, pX);
                    double bottomCurveY = TextArtHelper.FindYatX(bottomCurve, pX);
                    // Y is taken as a fraction of the bounds height measured from zero; e.g.
                    // height 100, Y 25, top 10, bottom 50 gives 10 + 0.25 × 40 = 20.
                    double pY = topCurveY + (polyLine.Points[i2].Y - 0d) / rotatedShapeHeight * (bottomCurveY - topCurveY);
                    newPoints.Add(new Point(pX, pY));
                }//end foreach point
                // Replaces the point list, so the caller's entity is modified directly.
                polyLine.Points = newPoints;
            }//end foreach polyline
        }
    }
}
