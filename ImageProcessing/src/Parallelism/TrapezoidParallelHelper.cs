/*
 * Divides an image into slanted blocks and runs an operation over them in numbered passes: blocks
 * that share a pass run in parallel, and the passes run one after another. IterateTrapezoids first
 * decides whether splitting is worthwhile, and otherwise uses one rectangle covering the whole
 * image. When it does split, GetTrapezoids tiles the image row by row and PopulatePassInfo numbers
 * the passes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace ImageProcessing.Parallelism
{
    internal class TrapezoidParallelHelper
    {
        internal static void IterateTrapezoids(ParallelConfigInfo parallelConfig, byte[] imageData, int imagePixelWidth, int imagePixelHeight, Func<byte[], int, int, Trapezoid, int> operation)
        {
            // Small images skip the search and get a single rectangular block with pass 0.
            if ((imagePixelWidth * imagePixelHeight) < parallelConfig.ParallelismThreshold)
            {
                var singleTrapezoid = new Trapezoid
                {
                    PassNumber = 0,
                    TopLeftPixel = new Point(0, 0),
                    TopRightPixel = new Point(imagePixelWidth - 1, 0),
                    BottomLeftPixel = new Point(0, imagePixelHeight - 1),
                    BottomRightPixel = new Point(imagePixelWidth - 1, imagePixelHeight - 1)
                };

                operation(imageData, imagePixelWidth, imagePixelHeight, singleTrapezoid);
                return;
            }

            bool sequentialConvert = true;
            int blockHeight = 0, blockWidth = 0, blockBase = 0;
            // Tries the largest task count first and settles for fewer until a block is big
            // enough. For a 1000×400 image, four threads and threshold 10000: blockWidth =
            // floor(995/4) = 248, blockHeight = 100, blockBase = 148, and 148 × 100 = 14800 meets
            // the threshold.
            for (int maxTasks = parallelConfig.MaxDegreeOfParallelism; maxTasks > 1; maxTasks--)
            {
                blockWidth = (int)Math.Floor((double)(imagePixelWidth - maxTasks - 1) / maxTasks);

                blockHeight = (int)Math.Floor((double)imagePixelHeight / maxTasks);
                // Shrinks the height until it is at most half the width, so blockBase is never
                // smaller than blockHeight.
                while (blockHeight > (blockWidth - blockHeight))
                {
                    blockHeight--;
                }

                blockBase = blockWidth - blockHeight;

                if ((blockBase * blockHeight) >= parallelConfig.ParallelismThreshold)
                {
                    sequentialConvert = false;
                    break;
                }
            }

            // Reached when no task count from MaxDegreeOfParallelism down to 2 gives a large
            // enough block, including when MaxDegreeOfParallelism is 1.
            if (sequentialConvert)
            {
                var singleTrapezoid = new Trapezoid
                {
                    PassNumber = 0,
                    TopLeftPixel = new Point(0, 0),
                    TopRightPixel = new Point(imagePixelWidth - 1, 0),
                    BottomLeftPixel = new Point(0, imagePixelHeight - 1),
                    BottomRightPixel = new Point(imagePixelWidth - 1, imagePixelHeight - 1)
                };

                operation(imageData, imagePixelWidth, imagePixelHeight, singleTrapezoid);
                return;
            }

            List<Trapezoid> trapezoids = GetTrapezoids(blockBase, blockWidth, blockHeight, imagePixelWidth, imagePixelHeight);
            PopulatePassInfo(trapezoids, blockHeight, imagePixelHeight);

            int maxPassNum = trapezoids.Max(t => (t.PassNumber));

            var PO = new ParallelOptions { MaxDegreeOfParallelism = parallelConfig.MaxDegreeOfParallelism };

            // Passes run in increasing order, and each Parallel.For finishes before the next pass
            // starts.
            for (int passNum = 0; passNum <= maxPassNum; passNum++)
            {
                var passTrapezoids = trapezoids.Where(t => t.PassNumber == passNum);
                var trapWrapper = new TrapezoidWrapper(imagePixelWidth, imagePixelHeight, imageData, passTrapezoids.ToArray(), operation);

                Parallel.For(0, passTrapezoids.Count(), PO, trapWrapper.Invoke);
            }
        }

        /// <summary>
        /// Tiles the image with blocks whose right edge slants blockHeight columns to the left
        /// going down. Every block after the first in a row is a parallelogram blockBase wide that
        /// starts just right of its neighbour on both its top and bottom lines. In the 1000×400
        /// example the first row is 0–247 over 0–147, then 248–395 over 148–295, and so on, with
        /// the last block stretched to column 999.
        /// </summary>
        private static List<Trapezoid> GetTrapezoids(int blockBase, int blockWidth, int blockHeight, int imagePixelWidth, int imagePixelHeight)
        {
            List<Trapezoid> retTrapezoids = new List<Trapezoid>();

            Trapezoid firstSquare = new Trapezoid();
            firstSquare.TopLeftPixel = new Point(0, 0);
            firstSquare.TopRightPixel = new Point(blockWidth - 1, 0);
            firstSquare.BottomLeftPixel = new Point(0, blockHeight - 1);
            firstSquare.BottomRightPixel = new Point(firstSquare.TopRightPixel.X - blockHeight, blockHeight - 1);

            firstSquare = AdjustBlockRightSide(firstSquare, imagePixelWidth, blockBase);
            retTrapezoids.Add(firstSquare);

            for (int topYIndex = 0; topYIndex < imagePixelHeight; )
            {
                int blockYSize, blockYMax;
                // When fewer than two block heights remain, this row takes every remaining line,
                // so no thin strip is left at the bottom.
                if ((topYIndex + (blockHeight * 2)) > imagePixelHeight)
                {
                    blockYSize = imagePixelHeight - topYIndex;
                }
                else
                    blockYSize = blockHeight;

                blockYMax = topYIndex + blockYSize - 1;

                var thisRow = (from t in retTrapezoids where t.TopRightPixel.Y == topYIndex orderby t.TopRightPixel.X select t);
                var previousRow = (from t in retTrapezoids where t.TopRightPixel.Y == topYIndex - blockHeight orderby t.TopRightPixel.X select t);

                if (!thisRow.Any())
                {
                    Trapezoid bottomTrapezoid = new Trapezoid();
                    bottomTrapezoid.TopLeftPixel = new Point(0, topYIndex);
                    bottomTrapezoid.BottomLeftPixel = new Point(0, blockYMax);

                    var previousRowLeftMost = previousRow.FirstOrDefault();
                    if (!previousRowLeftMost.IsEmpty())
                    {
                        // The top-right corner goes one column left of a previous-row bottom-right
                        // corner, and the bottom-right corner goes blockYSize columns further
                        // left. The loop moves right along the previous row until that bottom edge
                        // reaches blockBase. In the example, corner 147 gives 46, which is too
                        // small, so 295 is used instead: top 0–294, bottom 0–194.
                        int tmpRight = previousRowLeftMost.BottomRightPixel.X - 1;
                        int tmpLeft = tmpRight - blockYSize;
                        while (tmpLeft - blockBase < 0)
                        {
                            // With no block further right to step to, both right corners go to the
                            // last column, so this block covers the whole row.
                            if (previousRow.Count() == 1)
                            {
                                tmpRight = imagePixelWidth - 1;
                                tmpLeft = imagePixelWidth - 1;
                            }
                            else
                            {
                                previousRowLeftMost = (from t in previousRow where t.TopRightPixel.X > previousRowLeftMost.TopRightPixel.X select t).FirstOrDefault();
                                if (previousRowLeftMost.IsEmpty())
                                {
                                    tmpRight = imagePixelWidth - 1;
                                    tmpLeft = imagePixelWidth - 1;
                                }
                                else
                                {
                                    tmpRight = previousRowLeftMost.BottomRightPixel.X - 1;
                                    tmpLeft = tmpRight - blockYSize;
                                }
                            }
                        }

                        bottomTrapezoid.TopRightPixel = new Point(tmpRight, topYIndex);
                        bottomTrapezoid.BottomRightPixel = new Point(tmpLeft, blockYMax);

                        bottomTrapezoid = AdjustBlockRightSide(bottomTrapezoid, imagePixelWidth, blockBase);
                        retTrapezoids.Add(bottomTrapezoid);

                        if (bottomTrapezoid.TopRightPixel.X == (imagePixelWidth - 1)) //the bottomTrapezoid is also the rightmost one on this row, so don't do anything else on this row
                            topYIndex += blockYSize;
                    }
                }
                else
                {
                    // Keeps appending parallelograms to the right of the rightmost block until one
                    // reaches the last column, then moves down a row.
                    var previousTrap = thisRow.LastOrDefault();
                    int nextRightEdge = previousTrap.TopRightPixel.X;

                    while (nextRightEdge < (imagePixelWidth - 1))
                    {
                        previousTrap = (from t in retTrapezoids where t.TopRightPixel.X == nextRightEdge && t.TopRightPixel.Y == topYIndex select t).FirstOrDefault();

                        Trapezoid newTrap = new Trapezoid();

                        newTrap.TopLeftPixel = new Point(previousTrap.TopRightPixel.X + 1, previousTrap.TopRightPixel.Y);
                        newTrap.TopRightPixel = new Point(newTrap.TopLeftPixel.X + blockBase - 1, newTrap.TopLeftPixel.Y);
                        newTrap.BottomLeftPixel = new Point(previousTrap.BottomRightPixel.X + 1, previousTrap.BottomRightPixel.Y);
                        newTrap.BottomRightPixel = new Point(newTrap.BottomLeftPixel.X + blockBase - 1, newTrap.BottomLeftPixel.Y);

                        newTrap = AdjustBlockRightSide(newTrap, imagePixelWidth, blockBase);
                        retTrapezoids.Add(newTrap);

                        nextRightEdge = newTrap.TopRightPixel.X;
                    }
                    topYIndex += blockYSize;
                }
            }

            return retTrapezoids;
        }

        /// <summary>
        /// The first row gets passes 0, 1, 2, … from left to right. Each later row starts one pass
        /// after the previous-row block whose bottom-right corner meets its leftmost block's
        /// top-right corner, then counts up. In the example, the second row's leftmost block
        /// (top-right 294) matches the block ending at 295, which is pass 1, so that row gets
        /// passes 2, 3, …
        /// </summary>
        private static void PopulatePassInfo(IEnumerable<Trapezoid> trapezoids, int blockHeight, int imagePixelHeight)
        {
            int topYTracker;
            for (topYTracker = 0; topYTracker < imagePixelHeight; topYTracker += blockHeight)
            {
                var row = (from t in trapezoids where t.TopRightPixel.Y == topYTracker orderby t.TopRightPixel.X select t).ToList();
                if (!row.Any())
                    break;

                Point firstBlockTopLeft = row.First().TopLeftPixel;

                if (firstBlockTopLeft.X == 0 && firstBlockTopLeft.Y == 0)
                {
                    for (int passCounter = 0; passCounter < row.Count; passCounter++)
                    {
                        row[passCounter].PassNumber = passCounter;
                    }
                    continue;
                }

                var leftmostBlock = row.First();
                // Accepts a bottom-right corner at the same column or one column past, on the line
                // just above this row.
                var previousRow = trapezoids.Where(t => (t.BottomRightPixel.X == (leftmostBlock.TopRightPixel.X) || t.BottomRightPixel.X == (leftmostBlock.TopRightPixel.X + 1)) && t.BottomRightPixel.Y == (leftmostBlock.TopRightPixel.Y - 1)).FirstOrDefault();
                if (!leftmostBlock.IsEmpty() && !previousRow.IsEmpty())
                {
                    leftmostBlock.PassNumber = previousRow.PassNumber + 1;
                }

                for (int passCounter = 1; passCounter < row.Count; passCounter++)
                {
                    Trapezoid tmpBlock = row[passCounter];
                    tmpBlock.PassNumber = passCounter + leftmostBlock.PassNumber;
                }
            }
        }

        /// <summary>
        /// When a block's top-right corner lands within blockBase columns of the right edge, both
        /// right corners move to the last column, so no strip narrower than a block is left. In the
        /// example, 987 ≥ 999 − 148, so the corner moves to 999.
        /// </summary>
        private static Trapezoid AdjustBlockRightSide(Trapezoid trapezoid, int imagePixelWidth, int blockBase)
        {
            if ((imagePixelWidth - 1) - blockBase <= trapezoid.TopRightPixel.X)
            {
                // Point is a struct, so Offset is applied to local copies and the results are
                // assigned back; calling Offset on the property would change only a temporary
                // copy.
                var tmpTopRight = trapezoid.TopRightPixel;
                var tmpBottomRight = trapezoid.BottomRightPixel;
                var topShiftX = (imagePixelWidth - 1) - trapezoid.TopRightPixel.X;
                var bottomShiftX = (imagePixelWidth - 1) - trapezoid.BottomRightPixel.X;

                tmpTopRight.Offset(topShiftX, 0);
                tmpBottomRight.Offset(bottomShiftX, 0);

                trapezoid.TopRightPixel = tmpTopRight;
                trapezoid.BottomRightPixel = tmpBottomRight;
            }
            return trapezoid;
        }
    }

    /// <summary>
    /// Holds one pass's trapezoids so that the Parallel.For index picks which one to run; every
    /// call receives the whole buffer and the image size.
    /// </summary>
    internal class TrapezoidWrapper
    {
        private readonly int _imageWidth;
        private readonly int _imageHeight;
        private Func<byte[], int, int, Trapezoid, int> _chunkFunction;
        private Trapezoid[] _trapezoidsToProcess;
        private readonly byte[] _imageData;

        internal TrapezoidWrapper(int width, int height, byte[] imageData, Trapezoid[] trapezoids, Func<byte[], int, int, Trapezoid, int> function)
        {
            _imageWidth = width;
            _imageHeight = height;
            _imageData = imageData;
            _trapezoidsToProcess = trapezoids;
            _chunkFunction = function;
        }

        internal void Invoke(int i)
        {          
            Trapezoid currentTrapezoid = _trapezoidsToProcess[i];
            var completedValue = _chunkFunction(_imageData, _imageWidth, _imageHeight, currentTrapezoid);
        }
    }
}
