/*
 * Collects cut paths for one page as lists of 16-bit values, each list starting with an absolute
 * X,Y pair followed by X,Y offsets relative to the previous point. CutPageStart resets state and
 * opens a cut at the origin. Each CutPath clips its segments to the current page band and passes
 * them to CutLine. CutLine starts a new cut through MoveCutterPos whenever the cutter must jump,
 * and otherwise appends an offset through CutLineto. Finished cuts gather in XYCuts, which CutPath
 * also hands to renderData.m_xYCuts, and CutPageEnd moves to the page's bottom-right corner, which
 * stores any open cut.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace PrintEngine.Printing.Direct
{
    internal class JSONCutDataGenerator1 : ICutDataPrinterLanguageGenerator
    {
        /// <summary>
        /// Last point reached, in printer units; the relative offsets appended by CutLine are
        /// measured from it.
        /// </summary>
        private Point _currentCutterPos;
        /// <summary>
        /// Cut being built as flat X,Y values: the first pair is absolute and later pairs are
        /// relative. It is cleared whenever it is stored or a new cut starts.
        /// </summary>
        private List<short> _currentCut = new List<short>();
        /// <summary>
        /// Finished cuts; a clone made with createNewCutsList false shares this same list.
        /// </summary>
        private List<List<short>> _xYCuts;
        public List<List<short>> XYCuts
        {
            get => _xYCuts;
            set { _xYCuts = value; }
        }

        #region CutPage Methods

        public void CutPageStart(DirectRenderData renderData)
        {
            _currentCutterPos.X = 0;
            _currentCutterPos.Y = 0;
            _xYCuts = new List<List<short>>();
            // Both lists start empty; CutPath later points renderData.m_xYCuts at the generator's
            // own list.
            renderData.m_xYCuts = new List<List<short>>();
            // Opens a cut with the pair (0,0), so a first path that begins at the origin continues
            // it instead of opening another.
            MoveCutterPos(renderData, _currentCutterPos);
        }

        public void CutPageEnd(DirectRenderData renderData)
        {
            Point rightBottomOfPage = new Point();
            var data = (DirectInternalPrintData)renderData.Options.Tag;

            // Page width in inches times units per inch, rounded up; e.g. 4.0 × 300 gives 1200.
            rightBottomOfPage.X = (int)Math.Ceiling(renderData.fPageWidth * renderData.xUPI);

            var cumlen = renderData.fCumulativeCutPageLen;
            // The bottom edge is at least the minimum page length; e.g. cumulative 2.0 with a
            // minimum of 3.0 puts it at 3.0 × yUPI.
            if (cumlen < renderData.fMinPageLength)
                cumlen = renderData.fMinPageLength;

            rightBottomOfPage.Y = (int)Math.Ceiling(cumlen * renderData.yUPI);

            // Stores the open cut if it holds a segment, then leaves a lone corner pair in
            // _currentCut, which is not added to XYCuts here.
            MoveCutterPos(renderData, rightBottomOfPage);
        }
        public void CutPath(DirectRenderData renderData, Point[] points, int nNumPoints, bool bClosePath)
        {
            double pageLen = renderData.fCumulativeCutPageLen;
            // The clip rectangle is the current page's band within the whole strip; e.g.
            // cumulative length 2.0, page height 1.5, width 4.0 and 300 units per inch give
            // (0,600) to (1200,1050).
            Point clipTopLeft = new Point(0, (int)Math.Ceiling(pageLen * renderData.yUPI));
            pageLen += renderData.fPageHeight;
            Point clipBottomRight = new Point((int)Math.Ceiling(renderData.fPageWidth * renderData.xUPI), (int)Math.Ceiling(pageLen * renderData.yUPI));
            // With the cutter reset to the origin, the first segment forces a move unless the open
            // cut is non-empty and the path starts at (0,0).
            _currentCutterPos = new Point(0, 0);
            // Each consecutive pair of points is one segment, so fewer than two points cut nothing
            // here.
            for (int i = 1; i < nNumPoints; i++)
            {
                CutLine(renderData, points[i - 1], points[i], clipTopLeft, clipBottomRight);
            }
            if (bClosePath)
            {
                CutLine(renderData, points[nNumPoints - 1], points[0], clipTopLeft, clipBottomRight);
            }

            // A copy of the open cut is stored even when clipping left only a start pair or
            // nothing. The buffer is then cleared so the next path opens a new cut.
            XYCuts.Add(_currentCut.ToList());
            _currentCut.Clear();
            // renderData.m_xYCuts now refers to the same list, so later paths appear there as
            // well.
            renderData.m_xYCuts = XYCuts;
        }

        public void WriteXYCutsToFile(string filePath)
        {
            // With no cuts, no file is created.
            if (_xYCuts == null || _xYCuts.Count == 0)
                return;

            using (var writer = new StreamWriter(filePath))
            {
                foreach (var cut in _xYCuts)
                {
                    // Each cut goes on its own line as a bracketed, comma-separated list, e.g.
                    // [100,200,50,60].
                    writer.Write("[");
                    writer.Write(string.Join(",", cut));
                    writer.WriteLine("]");
                }
            }
        }

        public  ICutDataPrinterLanguageGenerator Clone(bool createNewCutsList = false)
        {
            var newGenerator = new JSONCutDataGenerator1();
            // The clone starts with an empty open cut. With createNewCutsList false it shares this
            // instance's XYCuts, so cuts from either one land in the same list.
            newGenerator._currentCutterPos = _currentCutterPos;
            if (createNewCutsList)
                newGenerator.XYCuts = new List<List<short>>();
            else
                newGenerator.XYCuts = XYCuts;
            return newGenerator;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Outputs the cut points to the printer language buffer. Makes sure to only output points
        /// within the clip rectangle
        /// </summary>
        /// <param name="startPoint"></param>
        /// <param name="endPoint"></param>
        /// <param name="clipTopLeft"></param>
        /// <param name="clipBottomRight"></param>
        private void CutLine(DirectRenderData renderData, Point startPoint, Point endPoint, Point clipTopLeft, Point clipBottomRight)
        {
            // Output happens only when Clip returns true, and it uses startPoint and endPoint as
            // Clip leaves them.
            if (ClipLine.Clip(ref startPoint, ref endPoint, clipTopLeft, clipBottomRight))
            {
                // A move is sent when the current cut is empty or the clipped start is not where
                // the cutter already is, so touching segments join into one cut.
                if (_currentCut.Count == 0 || _currentCutterPos.X != startPoint.X || _currentCutterPos.Y != startPoint.Y)
                {
                    Point pointToSend = startPoint;
                    ConstructPoint(ref pointToSend, false);
                    MoveCutterPos(renderData, pointToSend);
                    _currentCutterPos = startPoint;
                }

                // A segment that ends at the cutter's position adds no offset; e.g. a cutter at
                // (100,200) with an end at (150,260) appends (50,60).
                if (_currentCutterPos.X != endPoint.X || _currentCutterPos.Y != endPoint.Y)
                {
                    Point pointToSend = endPoint;
                    ConstructPoint(ref pointToSend, true);
                    CutLineto(renderData, pointToSend);
                    _currentCutterPos = endPoint;
                }
            }
        }
        /// <summary>
        /// Constructs points used by certain printer languages (e.g. HPGL)
        /// </summary>
        /// <param name="pPoint">Point being changed</param>
        /// <param name="bRelative">Use relative or absolute construction</param>
        private void ConstructPoint(ref Point pPoint, bool bRelative)
        {
            // Relative mode subtracts the cutter position, so it must run before _currentCutterPos
            // is moved to the new point.
            int X = bRelative ? (pPoint.X - _currentCutterPos.X) : pPoint.X;
            int Y = bRelative ? (pPoint.Y - _currentCutterPos.Y) : pPoint.Y;
            pPoint.X = X;
            pPoint.Y = Y;
        }

        /// <summary>
        /// Moves the cut position within a page.
        /// </summary>
        /// <param name="point">New cut position, in printer UPIs</param>
        private void MoveCutterPos(DirectRenderData renderData, Point point)
        {
            // More than 2 values means the cut holds at least one segment after its start pair; a
            // lone start pair is dropped.
            if (_currentCut.Count > 2)
                XYCuts.Add(_currentCut.ToList());
            _currentCut.Clear();
            _currentCutterPos = point;
            // Coordinates are cast to short, so they need to fit within -32768 to 32767.
            _currentCut.Add((short)point.X);
            _currentCut.Add((short)point.Y);
        }
        private void CutLineto(DirectRenderData renderData, Point point)
        {
            _currentCut.Add((short)point.X);
            _currentCut.Add((short)point.Y);
        }
        #endregion
    }
}
