/*
 * Builds top and bottom guide curves for text-art effects and reads heights off such curves.
 * CreateTextartCurves turns a text-art type and a box size into two polylines in local
 * coordinates. Curved types come from PolyLineHelper.MakeBezier and angular types from corner
 * points. FindYatX interpolates a polyline's Y at any X, so both curves can be sampled across the
 * box.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using PrintEngine.UDF;

namespace PrintEngine.BuildUDF
{
    public static class TextArtHelper
    {
        /// <summary>
        /// Interpolates along a polyline whose X values rise point by point; e.g. points (0,0) and
        /// (10,20) at x = 5 give 0 + 20 × (5 / 10) = 10. With fewer than two points, or an x in no
        /// segment and not within 0.001 of either end, the result is 0.
        /// </summary>
        public static double FindYatX(
            IList<Point> curv,
            double x)
        {
            double result = 0;
            // iterate through the POLYLINE
            if (curv.Count > 1)
            {
                // Stops at the first segment containing x, so where segments share an end point
                // the earlier one wins; i never passes Count - 2, keeping i + 1 in range.
                int i = 0;
                bool bFound = false;
                do
                {
                    // check to see this is the X
                    if ((curv[i].X <= x) && (x <= curv[i + 1].X))
                    {
                        result = curv[i].Y + (curv[i + 1].Y - curv[i].Y) * ((x - curv[i].X) / (curv[i + 1].X - curv[i].X));
                        bFound = true;
                    }
                    else
                        i++;

                } while ((bFound == false) && (i < (curv.Count - 1)));

                // Lets an x up to 0.001 beyond either end take that end's Y instead of 0.
                if (bFound == false)
                {
                    // verify end node
                    if (Math.Abs(curv[curv.Count - 1].X - x) < 0.001)
                    {
                        result = curv[curv.Count - 1].Y;
                    }
                }
                if (bFound == false)
                {
                    // verify end node
                    if (Math.Abs(curv[0].X - x) < 0.001)
                    {
                        result = curv[0].Y;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Fills both curves and returns 0, or returns 1 for an unhandled type such as None; Fit
        /// returns 0 without touching the lists. Bezier cases replace a list, the others append to
        /// the caller's list, which must then be non-null and keeps any points it already had.
        /// </summary>
        public static int CreateTextartCurves(TextArtType textartType, Rect bounds, ref IList<Point> topCurve, ref IList<Point> bottomCurve)
        {
            int result = 0;
            // Only the size of bounds is used: at the origin Top is 0 and Bottom equals the
            // height.
            Rect rc = bounds;
            rc.Location = new Point(0, 0);
            double w = rc.Width;
            double halfHeight = rc.Height / 2;
            double halfWidth = rc.Width / 2;
            Point p;

            switch (textartType)
            {
                // Edges sit an eighth of the height inside the box, with control points offset by
                // 128 / 4 × (height / 8 / 9); 128 / 4 is integer division giving 32, so for height
                // 72 the top curve's control points lie at y = 9 − 32 = −23 and 9 + 32 = 41.
                case TextArtType.Wave:
                    topCurve = PolyLineHelper.MakeBezier(
                        new Point(rc.Left, rc.Top + rc.Height / 8),
                        new Point(rc.Left + rc.Width / 4, rc.Top + rc.Height / 8 - 128 / 4 * (rc.Height / 8 / 9)),
                        new Point(rc.Right - rc.Width / 4, rc.Top + rc.Height / 8 + 128 / 4 * (rc.Height / 8 / 9)),
                        new Point(rc.Right, rc.Top + rc.Height / 8)
                        );
                    bottomCurve = PolyLineHelper.MakeBezier(
                        new Point(rc.Left, rc.Bottom - rc.Height / 8),
                        new Point(rc.Left + rc.Width / 4, rc.Bottom - rc.Height / 8 - 128 / 4 * (rc.Height / 8 / 9)),
                        new Point(rc.Right - rc.Width / 4, rc.Bottom - rc.Height / 8 + 128 / 4 * (rc.Height / 8 / 9)),
                        new Point(rc.Right, rc.Bottom - rc.Height / 8)
                        );
                    break;
                // Straight edges closing in toward the right: with height 100 the top runs from
                // (0,0) to (width,30) and the bottom from (0,100) to (width,70).
                case TextArtType.FadeRight:
                    topCurve.Add(rc.TopLeft);
                    p = new Point(rc.TopRight.X, rc.TopRight.Y);
                    p.Y = (rc.BottomRight.Y - rc.TopRight.Y) * (0.3);
                    topCurve.Add(p);
                    bottomCurve.Add(rc.BottomLeft);
                    p = new Point(rc.BottomRight.X, rc.BottomRight.Y);
                    p.Y = (rc.BottomRight.Y - rc.TopRight.Y) * (0.7);
                    bottomCurve.Add(p);
                    break;
                // Control points a third of the height inside each edge bend both curves toward
                // the middle while their ends stay on the corners.
                case TextArtType.ArchesIn:
                    topCurve = PolyLineHelper.MakeBezier(
                        new Point(rc.Left, rc.Top),
                        new Point(rc.Left + w / 4, rc.Top + rc.Height / 3),
                        new Point(rc.Right - w / 4, rc.Top + rc.Height / 3),
                        new Point(rc.Right, rc.Top)
                        );
                    bottomCurve = PolyLineHelper.MakeBezier(
                        new Point(rc.Left, rc.Bottom),
                        new Point(rc.Left + w / 4, rc.Bottom - rc.Height / 3),
                        new Point(rc.Right - w / 4, rc.Bottom - rc.Height / 3),
                        new Point(rc.Right, rc.Bottom)
                        );
                    break;
                // Ends start a quarter of the height in and control points lie a twelfth outside
                // the box, so the curves bow outward; for a standard cubic the midpoint lands at
                // (h/4)/4 − 3(h/12)/4 = 0, exactly on the edge.
                case TextArtType.ArchesOut:
                    topCurve = PolyLineHelper.MakeBezier(
                        new Point(rc.Left, rc.Top + rc.Height / 4),
                        new Point(rc.Left + w / 4, rc.Top - rc.Height / 12),
                        new Point(rc.Right - w / 4, rc.Top - rc.Height / 12),
                        new Point(rc.Right, rc.Top + rc.Height / 4)
                        );
                    bottomCurve = PolyLineHelper.MakeBezier(
                        new Point(rc.Left, rc.Bottom - rc.Height / 4),
                        new Point(rc.Left + w / 4, rc.Bottom + rc.Height / 12),
                        new Point(rc.Right - w / 4, rc.Bottom + rc.Height / 12),
                        new Point(rc.Right, rc.Bottom - rc.Height / 4)
                        );
                    break;
                // Same top as ArchesOut over a straight bottom edge.
                case TextArtType.ArchTopUp:
                    topCurve = PolyLineHelper.MakeBezier(
                        new Point(rc.Left, rc.Top + rc.Height / 4),
                        new Point(rc.Left + w / 4, rc.Top - rc.Height / 12),
                        new Point(rc.Right - w / 4, rc.Top - rc.Height / 12),
                        new Point(rc.Right, rc.Top + rc.Height / 4)
                        );
                    bottomCurve.Add(rc.BottomLeft);
                    bottomCurve.Add(rc.BottomRight);
                    break;
                // Same top as ArchesIn over a straight bottom edge.
                case TextArtType.ArchTopDown:
                    topCurve = PolyLineHelper.MakeBezier(
                        new Point(rc.Left, rc.Top),
                        new Point(rc.Left + w / 4, rc.Top + rc.Height / 3),
                        new Point(rc.Right - w / 4, rc.Top + rc.Height / 3),
                        new Point(rc.Right, rc.Top)
                        );
                    bottomCurve.Add(rc.BottomLeft);
                    bottomCurve.Add(rc.BottomRight);
                    break;
                // Two V shapes, the top from the top corners to the centre and the bottom from the
                // mid-height sides to the bottom centre, so the band stays half the height thick.
                case TextArtType.PeakDown:
                    topCurve.Add(rc.TopLeft);
                    p = new Point(rc.TopLeft.X + halfWidth, rc.TopLeft.Y + halfHeight);
                    topCurve.Add(p);
                    topCurve.Add(rc.TopRight);
                    p = new Point(rc.TopLeft.X, rc.TopLeft.Y + halfHeight);
                    bottomCurve.Add(p);
                    p = new Point(rc.TopLeft.X + halfWidth, rc.BottomLeft.Y);
                    bottomCurve.Add(p);
                    p = new Point(rc.TopRight.X, rc.TopLeft.Y + halfHeight);
                    bottomCurve.Add(p);
                    break;
                // Mirror of PeakDown, again half the height apart at every X.
                case TextArtType.PeakUp:
                    p = new Point(rc.TopLeft.X, rc.TopLeft.Y + halfHeight);
                    topCurve.Add(p);
                    p = new Point(rc.TopLeft.X + halfWidth, rc.TopLeft.Y);
                    topCurve.Add(p);
                    p = new Point(rc.TopRight.X, rc.TopLeft.Y + halfHeight);
                    topCurve.Add(p);
                    bottomCurve.Add(rc.BottomLeft);
                    p = new Point(rc.TopLeft.X + halfWidth, rc.TopLeft.Y + halfHeight);
                    bottomCurve.Add(p);
                    bottomCurve.Add(rc.BottomRight);
                    break;
                // Parallel edges each dropping half the height from left to right.
                case TextArtType.AngleDown:
                    topCurve.Add(rc.TopLeft);
                    p = new Point(rc.TopRight.X, rc.TopRight.Y + halfHeight);
                    topCurve.Add(p);
                    p = new Point(rc.TopLeft.X, rc.TopLeft.Y + halfHeight);
                    bottomCurve.Add(p);
                    bottomCurve.Add(rc.BottomRight);
                    break;
                // Parallel edges each rising half the height from left to right.
                case TextArtType.AngleUp:
                    p = new Point(rc.TopLeft.X, rc.TopLeft.Y + halfHeight);
                    topCurve.Add(p);
                    topCurve.Add(rc.TopRight);
                    bottomCurve.Add(rc.BottomLeft);
                    p = new Point(rc.TopRight.X, rc.TopRight.Y + halfHeight);
                    bottomCurve.Add(p);
                    break;
                case TextArtType.Fit:
                    break;
                default:
                    result = 1;
                    break;
            }
            return result;
        }
    }
}
