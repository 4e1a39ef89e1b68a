/*
 * Produces the cutter commands for a page in VGL RLE form. CutPageStart opens cut data and parks
 * the cutter at the origin, CutPath cuts a polyline clipped to the current page band, and
 * CutPageEnd moves to the page's far corner and closes the cut data. _currentCutterPos carries the
 * cutter position between calls, so moves are skipped when the cutter is already in place and
 * line-to operands are made relative to it. Calls must run start, paths, end.
 */
using System.Drawing;

namespace PrintEngine.Printing.Direct
{
    #region BeginClass: VglRleCutDataGenerator1
    public class VglRleCutDataGenerator1 : ICutDataPrinterLanguageGenerator
    {
        /// <summary>
        /// The position field is reset before the move so that the first CutLine compares against
        /// the origin the printer was just sent to.
        /// </summary>
        public void CutPageStart(DirectRenderData renderData)
        {
            VglRleCommands.SendEscQC(renderData.PrintJobOutputStream);

            VglRleCommands.SendEscQL(renderData.PrintJobOutputStream);

            _currentCutterPos.X = 0;
            _currentCutterPos.Y = 0;

            MoveCutterPos(renderData, _currentCutterPos);
        }

        /// <summary>
        /// Finishes with an absolute move to (page width, page end), then sends the cut-data close
        /// and end commands.
        /// </summary>
        public void CutPageEnd(DirectRenderData renderData)
        {
            System.Drawing.Point endPos = new System.Drawing.Point();

            DirectInternalPrintData dipd = (DirectInternalPrintData)renderData.Options.Tag;

            endPos.X = (int)(renderData.fPageWidth * renderData.xUPI);

            double ending = renderData.fCumulativeCutPageLen;
            // The end is never short of fMinPageLength. Example: a cumulative 2.5 against a
            // minimum of 3.0 with yUPI 600 gives Y = 1800.
            ending = ending < renderData.fMinPageLength ?
                renderData.fMinPageLength : ending;
            endPos.Y = (int)(ending * renderData.yUPI);
            MoveCutterPos(renderData, endPos);

            VglRleCommands.SendEscQF(renderData.PrintJobOutputStream);

            VglRleCommands.SendEscE(renderData.PrintJobOutputStream);
        }

        /// <summary>
        /// Clips each segment to a band spanning the page width and running from
        /// fCumulativeCutPageLen for one fPageHeight, scaled to device units. Example: cumulative
        /// 4.0, height 2.0 and yUPI 600 give Y from 2400 to 3600.
        /// </summary>
        public void CutPath(DirectRenderData renderData, Point[] points, int nNumPoints, bool bClosePath)
        {
            double startPage = renderData.fCumulativeCutPageLen;
            System.Drawing.Point clipTopLeft = new System.Drawing.Point(0, (int)(startPage * renderData.yUPI));
            startPage += renderData.fPageHeight;

            System.Drawing.Point clipBottomRight = new System.Drawing.Point((int)(renderData.fPageWidth * renderData.xUPI), (int)(startPage * renderData.yUPI));

            // Fewer than two points cut no segments here.
            for (int i = 1; i < nNumPoints; i++)
            {
                CutLine(renderData, points[i - 1], points[i], clipTopLeft, clipBottomRight);
            }

            // Closing joins the last point to the first, so nNumPoints must be at least 1 when
            // bClosePath is set.
            if (bClosePath)
            {
                CutLine(renderData, points[nNumPoints - 1], points[0], clipTopLeft, clipBottomRight);
            }
        }


        public ICutDataPrinterLanguageGenerator Clone(bool createNewCutsList = false)
        {
            throw new System.NotSupportedException();
        }


        /// <summary>
        /// Sends nothing unless ClipLine.Clip returns true. The points are passed by ref, so the
        /// endpoints used below are the ones Clip leaves in them.
        /// </summary>
        private void CutLine(DirectRenderData renderData, System.Drawing.Point startPoint, System.Drawing.Point endPoint, System.Drawing.Point clipTopLeft, System.Drawing.Point clipBottomRight)
        {
            // A move is sent only when the cutter is not already at the start point, which lets
            // connected segments skip it.
            if (ClipLine.Clip(ref startPoint, ref endPoint, clipTopLeft, clipBottomRight))
            {
                System.Drawing.Point pPoint;

                if (_currentCutterPos.X != startPoint.X || _currentCutterPos.Y != startPoint.Y)
                {
                    pPoint = startPoint;

                    ConstructPoint(ref pPoint, false);

                    MoveCutterPos(renderData, pPoint);

                    _currentCutterPos = startPoint;
                }

                if (_currentCutterPos.X != endPoint.X || _currentCutterPos.Y != endPoint.Y)
                {
                    pPoint = endPoint;

                    // The line-to operand is relative. ConstructPoint has already moved
                    // _currentCutterPos to the start, so the offset is end minus start; for
                    // example (100,50) to (130,50) sends (30,0).
                    ConstructPoint(ref pPoint, true);

                    CutLineto(renderData, pPoint);

                    _currentCutterPos = endPoint;
                }
            }
        }

        /// <summary>
        /// Converts pPoint in place to absolute or relative coordinates and records the original
        /// absolute point as the new cutter position. The relative offset is taken before that
        /// update.
        /// </summary>
        private void ConstructPoint(ref System.Drawing.Point pPoint, bool bRelative)
        {
            int nX = bRelative ? pPoint.X - _currentCutterPos.X : pPoint.X;
            int nY = bRelative ? pPoint.Y - _currentCutterPos.Y : pPoint.Y;

            _currentCutterPos = pPoint;

            pPoint.X = nX;
            pPoint.Y = nY;
        }

        private void MoveCutterPos(DirectRenderData renderData, System.Drawing.Point point)
        {

            VglRleCommands.SendEscQN(renderData.PrintJobOutputStream, point);
        }

        private void CutLineto(DirectRenderData renderData, System.Drawing.Point point)
        {

            VglRleCommands.SendEscQK(renderData.PrintJobOutputStream, point);
        }

        private System.Drawing.Point _currentCutterPos;

    }
    #endregion
}
// EndOfFile : VglRleCutDataGenerator1.cs
