using System;
using System.Runtime.CompilerServices;
using System.Text;

namespace Syranex.Printing.Core;

/// <summary>
/// Compresses 24bpp RGB image rows with the PackBits-style encoding of PWG raster:
/// - Each row starts with its repeat count minus one (up to 256 identical rows).
/// - A run of 2 to 128 identical pixels is written as the count minus one, then the pixel.
/// - A single pixel is written as 0, then the pixel.
/// - 2 to 128 differing pixels are written as 257 minus the count, then the pixels.
/// 
/// Rows are assumed to be unpadded unless a stride is supplied.
/// </summary>
internal static class RlePackBits
{
    /// <summary>
    /// Compresses a raw image.
    /// </summary>
    /// <param name="width">Pixel width of the image.</param>
    /// <param name="stride">Bytes per row; 0 means <c>width * 3</c>.</param>
    /// <param name="height">Pixel height of the image.</param>
    public static byte[] Compress(byte[] rawImage, int width, int height, int stride = 0)
    {
        // With an explicit height, any bytes after the last row are ignored and the padded-stride
        // check is skipped.
        return CompressBand(rawImage, width, 0, height, stride > 0 ? stride : width * 3);
    }

    /// <summary>
    /// Compresses all rows contained in the buffer.
    /// </summary>
    public static byte[] CompressBand(byte[] rawImage, int width, int stride = 0)
    {
        return CompressBand(rawImage, width, 0, -1, stride);
    }

    /// <summary>
    /// Compress a contiguous set of rows starting from the given offset row.
    /// </summary>
    /// <param name="bandStartRow">The first row of the image to read. Usually 0.</param>
    /// <param name="bandRowCount">The number of rows to read, or -1 to use all. Usually leave at -1.</param>
    internal static unsafe byte[] CompressBand(byte[] rawImage, int width, int bandStartRow, int bandRowCount, int stride = 0)
    {
        if (bandStartRow < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(bandStartRow), "Band start row cannot be negative.");
        }

        // Packed bytes per row. Only these bytes are compared and encoded, so any stride padding
        // is never written to the output.
        int bufferStride = width * 3;
        bool strideGiven = stride > 0;
        if (stride <= 0)
        {
            stride = bufferStride;
        }

        // -1 means take every row the buffer holds. The buffer must then hold a whole number of
        // strides.
        if (bandRowCount == -1)
        {
            if (rawImage.Length % stride != 0)
            {
                throw new ArgumentException($"Buffer size ({rawImage.Length} bytes) is not evenly divisible by stride ({stride} bytes). " +
                                            "Ensure the buffer contains complete rows of pixel data.");
            }
            bandRowCount = rawImage.Length / stride;
            if (bandRowCount == 0)
            {
                throw new ArgumentException("Buffer is too small to contain even one row of pixel data.");
            }
        }
        else if (bandRowCount <= 0)
        {
            // Any other value of zero or below is rejected.
            throw new ArgumentException("Band row count must be greater than zero.", nameof(bandRowCount));
        }

        // One past the last row read. The buffer must reach stride * lastConsideredRow bytes.
        int lastConsideredRow = bandStartRow + bandRowCount; // EXCLUSIVE
        int maxRequiredLength = stride * lastConsideredRow;
        if (rawImage.Length < maxRequiredLength)
        {
            throw new ArgumentException($"Source data is too small. Expected at least {maxRequiredLength} bytes based on " +
                                        $"Stride {stride}, Band Start Row {bandStartRow}, and Band Row Count {bandRowCount}, " +
                                        $"but got {rawImage.Length} bytes.");
        }

        // reject data that appears to use a padded stride when none was given - padding is not handled here.
        // if there is enough extra slack at the end of the buffer to hold padded rows, we error.
        if (!strideGiven && bandStartRow == 0 && rawImage.Length > maxRequiredLength)
        {
            // Row size rounded up to 4 bytes. Width 5 gives 15 bytes packed and 16 padded.
            int paddedStride = ((width * 24 + 31) & ~31) >> 3;
            int paddedMaxRequiredLength = paddedStride * lastConsideredRow;
            if (rawImage.Length >= paddedMaxRequiredLength)
            {
                throw new ArgumentException($"Source data size suggests a padded stride of {paddedStride} bytes per row. " +
                                            $"Please specify the correct stride parameter to avoid misinterpretation of the image data.");
            }
        }

        /* Worst case: one count byte for every three pixel bytes, plus per-row overhead. */
        var scratchBytes = new byte[rawImage.Length + (rawImage.Length / 3) + bandRowCount * 2];
        // The actual output length, set once encoding ends. The result is trimmed to this size.
        int scratchUsage = 0;

        /* 
         * Run Length Encoding:
         * 
         * Each row begins by describing how many times that row repeats.
         */
        fixed (byte* imagePtr = rawImage)
        fixed (byte* binaryOutputDestination = scratchBytes)
        {
            byte* output = binaryOutputDestination;

            for (int row = 0; row < bandRowCount;)
            {
                int rowRepeats = 1;
                byte* rowStart = imagePtr + ((bandStartRow + row) * stride);

                // At most 256 rows are grouped, because the count byte stores repeats minus one (0
                // to 255).
                for (; row + rowRepeats < bandRowCount && rowRepeats < 256; rowRepeats++)
                {
                    byte* candidateRow = imagePtr + ((bandStartRow + row + rowRepeats) * stride);
                    // Rows are compared only over the packed width, so differences inside stride
                    // padding do not break a repeat.
                    if (!BuffersEqualUnsafe(rowStart, candidateRow, bufferStride)) break;
                }

                /*
                 * Output the number of row repeats minus one; 256 identical rows yield 255.
                 */
                *output++ = (byte)(rowRepeats - 1);

                // Pixels are read 3 bytes at a time from the row start, with no per-pixel stride.
                byte* rowPixelSource = rowStart;
                for (int pix = 0; pix < width;)
                {
                    int startPixel = pix;
                    pix++;

                    // Stops at 128 pixels, which keeps the count byte runPixels - 1 within 127.
                    for (; pix < width && (pix - startPixel) < 128; pix++)
                    {
                        int pixelBufferIdxNew = pix * 3;
                        int pixelBufferIdxOld = (pix - 1) * 3;

                        if ((rowPixelSource[pixelBufferIdxNew + 0] != rowPixelSource[pixelBufferIdxOld + 0])
                            || (rowPixelSource[pixelBufferIdxNew + 1] != rowPixelSource[pixelBufferIdxOld + 1])
                            || (rowPixelSource[pixelBufferIdxNew + 2] != rowPixelSource[pixelBufferIdxOld + 2]))
                        {
                            break;
                        }
                    }

                    // A result of 1 means the next pixel differs, or the row has ended. The
                    // literal path below handles that case.
                    int runPixels = pix - startPixel;
                    /* if at least two colors match in a row */
                    if (runPixels > 1)
                    {
                        /* then if we can do a plain description, do so */
                        *output++ = (byte)(runPixels - 1);

                        /* Then, grab those pixels and output one copy... */
                        byte* rleRepeat = rowPixelSource + (startPixel * 3);
                        *output++ = *(rleRepeat + 0); // red
                        *output++ = *(rleRepeat + 1); // green
                        *output++ = *(rleRepeat + 2); // blue
                    }
                    else
                    {
                        /* We need to look ahead 1 pixel to check for wasted block memory. */
                        pix = startPixel;
                        // The literal run stops before any pixel that equals the one after it, so
                        // that pair is encoded as a repeat on the next pass.
                        int runStart = pix;
                        int notSameBytes = 0;
                        for (; pix < width && notSameBytes < 128; notSameBytes++, pix++)
                        {
                            if (pix + 1 < width)
                            {
                                int pixelBufferIdxNew = pix * 3;
                                int pixelBufferIdxNext = (pix + 1) * 3;

                                if ((rowPixelSource[pixelBufferIdxNew] == rowPixelSource[pixelBufferIdxNext]) &&
                                    (rowPixelSource[pixelBufferIdxNew + 1] == rowPixelSource[pixelBufferIdxNext + 1]) &&
                                    (rowPixelSource[pixelBufferIdxNew + 2] == rowPixelSource[pixelBufferIdxNext + 2]))
                                {
                                    // there's a repeat coming, so end the literal run and RLE it next
                                    break;
                                }
                            }
                        }
                        // A single literal pixel is written with count 0, the same as a repeat of
                        // length one. 257 - 1 would not fit in a byte.
                        if (notSameBytes == 1)
                        {
                            /* Output the single pixel... */
                            *output++ = 0;
                            byte* curPixelSource = rowPixelSource + (runStart * 3);
                            *output++ = *(curPixelSource + 0); // red
                            *output++ = *(curPixelSource + 1); // green
                            *output++ = *(curPixelSource + 2); // blue
                        }
                        else
                        {
                            /* We have a packbits run. */
                            *output++ = (byte)(257 - notSameBytes);

                            // Copies notSameBytes pixels of 3 bytes each. Header byte example: 3
                            // pixels gives 257 - 3 = 254.
                            byte* curPixelSource = rowPixelSource + runStart * 3;
                            for (int nextPixel = notSameBytes * 3, i = 0; i < nextPixel; i++)
                            {
                                *output++ = curPixelSource[i];
                            }
                        }
                    }
                }

                // Skips the rows covered by this repeat count, so they are never encoded again.
                row += rowRepeats;
            }

            // Pointer difference gives the number of bytes written into the scratch buffer.
            scratchUsage = (int)(output - binaryOutputDestination);
        }

        var outputWriteBuffer = new byte[scratchUsage];
        Array.Copy(scratchBytes, outputWriteBuffer, scratchUsage);
        return outputWriteBuffer;
    }

    /// <summary>
    /// Compares two buffers eight bytes at a time, then the remaining bytes one by one.
    /// </summary>
    private static unsafe bool BuffersEqualUnsafe(byte* a, byte* b, int length)
    {
        // Number of full 8-byte blocks. The tail bytes are compared one at a time below.
        int ulongLimit = length >> 3; // / 8

        // Reads through ulong pointers with no alignment check. Row starts are not aligned when
        // the stride is not a multiple of 8.
        ulong* ulongIndexedA = (ulong*)a;
        ulong* ulongIndexedB = (ulong*)b;

        for (int i = 0; i < ulongLimit; i++)
        {
            if (ulongIndexedA[i] != ulongIndexedB[i])
            {
                return false;
            }
        }

        int byteLimit = ulongLimit << 3;
        for (int i = byteLimit; i < length; i++)
        {
            if (a[i] != b[i])
            {
                return false;
            }
        }

        return true;
    }
}
