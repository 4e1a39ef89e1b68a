/*
 * Splits an image buffer into horizontal bands of whole rows and runs one operation per band, in
 * parallel when the image is large enough. IterateRows chooses the number of bands from the pixel
 * count and the config. RowWrapper then turns each Parallel.For index into a byte segment that
 * covers its rows.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ImageProcessing.Parallelism
{
    internal class RowParallelHelper
    {
        internal static void IterateRows(ParallelConfigInfo parallelConfig, byte[] imageData, int width, int height, Func<IList<byte>, int> operation)
        {
            int rowsPerChunk;
            // Allows one task per ParallelismThreshold pixels, capped by MaxDegreeOfParallelism.
            // For example, 100×50 pixels with threshold 1000 and four threads gives min(4, 5) = 4
            // tasks of ceil(50/4) = 13 rows each.
            var threshChunksPossible = (GetQuotientCeiling(height * width, parallelConfig.ParallelismThreshold));
            var maxTasks = Math.Min(parallelConfig.MaxDegreeOfParallelism, threshChunksPossible);

            if (maxTasks == 1)
            {
                var completedValue = operation(imageData);
                return;
            }
            rowsPerChunk = GetQuotientCeiling(height, maxTasks);

            var PO = new ParallelOptions { MaxDegreeOfParallelism = parallelConfig.MaxDegreeOfParallelism };
            var rowWrapper = new RowWrapper(0, height - 1, rowsPerChunk, width, imageData, operation);

            Parallel.For(0, maxTasks, PO, rowWrapper.Invoke);
        }

        internal static int GetQuotientCeiling(int numerator, int denominator)
        {
            // Ceiling division for positive numbers: 10 and 4 give 1 + 9/4 = 3.
            return 1 + (numerator - 1) / denominator;
        }
    }

    internal class RowWrapper
    {
        private readonly int _firstRowIndex;
        private readonly int _lastRowIndex;
        private readonly int _rowsPerChunk;
        private readonly int _imageWidth;
        private Func<IList<byte>, int> _chunkFunction;
        private readonly byte[] _imageData;

        internal RowWrapper(int firstIndex, int lastIndex, int rowsPerChunk, int width, byte[] imageData, Func<IList<byte>, int> function)
        {
            _firstRowIndex = firstIndex;
            _lastRowIndex = lastIndex;
            _rowsPerChunk = rowsPerChunk;
            _imageWidth = width;
            _chunkFunction = function;
            _imageData = imageData;
        }

        internal void Invoke(int i)
        {
            var bytesPerRow = 4 * _imageWidth;

            var rowsStartIndex = _firstRowIndex + (i * _rowsPerChunk);
            // Rounding the band size up can leave trailing indices with no rows. With height 5 and
            // 4 tasks, bands are 2 rows, so index 3 would start at row 6 and does nothing.
            if (rowsStartIndex > _lastRowIndex)
                return;

            var rowsEndIndex = Math.Min(rowsStartIndex + _rowsPerChunk - 1, _lastRowIndex);
            var rowCount = rowsEndIndex - rowsStartIndex + 1;

            // Offsets assume 4 bytes per pixel. The Min above shortens the last band, to rows
            // 39–49 in the 50-row example.
            SlimArraySegment<byte> workingSegment = new SlimArraySegment<byte>(_imageData, rowsStartIndex * bytesPerRow, rowCount * bytesPerRow);
                        
            var completedValue = _chunkFunction(workingSegment);
        }
    }
}
