/*
 * Error-diffusion dithering turns the pixels of one trapezoid-shaped region of a BGRA byte buffer
 * into pure white or opaque black. The constructor builds brightness and contrast lookup tables
 * from the parameters. Execute walks the region row by row, passes each pixel through those
 * tables, snaps it to white or black with GetClosestColor_WhiteOrBlack and writes it back in
 * place. It then hands the per-channel error to DistributeError, which pushes weighted shares onto
 * neighbouring pixels through ApplyDistributedError. Pixels later in the scan therefore read
 * values already changed by earlier ones.
 */
using System;
using System.Linq;
using ImageProcessing.Parallelism;

namespace ImageProcessing.Implementations
{
	internal class BinaryDitherFSImplementation
	{
		internal ImageProcessParameters ProcessParameters { get; private set; }

		private readonly byte[] _contrastTable;
		private readonly byte[] _brightnessTable;

		internal BinaryDitherFSImplementation(ImageProcessParameters processParams)
		{
			ProcessParameters = processParams;

			_contrastTable		= Common.GetContrastLookupTable(ProcessParameters.ContrastThreshold);
			_brightnessTable	= Common.GetBrightnessLookupTable(ProcessParameters.BrightnessThreshold);
		}

		public int Execute(byte[] imageData, int imagePixelWidth, int imagePixelHeight, Trapezoid trapezoid)
		{
			// These flags record whether the trapezoid touches the left, right or bottom border of
			// the image. DistributeError uses them to stop error from being pushed past those
			// borders.
			var isOnLeftEdge		= trapezoid.TopLeftPixel.X == 0;
			var isOnRightEdge		= trapezoid.TopRightPixel.X == imagePixelWidth - 1;
			var includesBottomRow	= trapezoid.BottomLeftPixel.Y == imagePixelHeight - 1;

			var stride				= Common.BytesPerPixel * imagePixelWidth;
			var trapezoidHeight		= trapezoid.BottomLeftPixel.Y - trapezoid.TopLeftPixel.Y + 1;
			var firstByteIndex		= Common.BytesPerPixel * (imagePixelWidth * trapezoid.TopLeftPixel.Y + trapezoid.TopLeftPixel.X);

			for (int row = 0; row < trapezoidHeight; row++)
			{
				// Unless the region touches the left border, each row starts one pixel further
				// left than the row above, so row 2 starts two pixels left of TopLeftPixel.X.
				var firstByteInRowIndex = isOnLeftEdge
					? (firstByteIndex + stride * row)
					: (firstByteIndex + stride * row - Common.BytesPerPixel * row);

				var rowWidthInPixels = trapezoid.TopRightPixel.X - trapezoid.TopLeftPixel.X + 1;

				// A region on the left border only loses one pixel of width per row, and a region
				// on the right border only gains one. Otherwise the width stays that of the top
				// row.
				if (isOnLeftEdge && !isOnRightEdge)
				{
					rowWidthInPixels -= row;
				}

				else if (isOnRightEdge && !isOnLeftEdge)
				{
					rowWidthInPixels += row;
				}

				for (int column = 0; column < rowWidthInPixels; column++)
				{
					var targetPixelIndex = column * Common.BytesPerPixel + firstByteInRowIndex;

					// A pixel whose four bytes would run past the end of the buffer is skipped and
					// left unchanged.
					if (targetPixelIndex + 3 >= imageData.Length)
						continue;

					var blue  = imageData[targetPixelIndex + 0];
					var green = imageData[targetPixelIndex + 1];
					var red   = imageData[targetPixelIndex + 2];
					var alpha = imageData[targetPixelIndex + 3];

					// Brightness is applied before contrast, and only to the colour channels.
					// Alpha passes through unchanged.
					blue  = _brightnessTable[blue];
					green = _brightnessTable[green];
					red   = _brightnessTable[red];

					blue  = _contrastTable[blue];
					green = _contrastTable[green];
					red   = _contrastTable[red];

					var closestColor = GetClosestColor_WhiteOrBlack(blue, green, red, alpha);

					// The errors are ints and can be negative. Both target colours have alpha 255,
					// so the alpha error is never positive.
					var quantError =
						new [] {blue - closestColor[0], green - closestColor[1], red - closestColor[2], alpha - closestColor[3]};

					imageData[targetPixelIndex + 0] = closestColor[0];
					imageData[targetPixelIndex + 1] = closestColor[1];
					imageData[targetPixelIndex + 2] = closestColor[2];
					imageData[targetPixelIndex + 3] = closestColor[3];

					// Diffusion is skipped when the four errors add up to zero, for example for a
					// pixel that is already 255,255,255,255.
					if (quantError.Sum() == 0)
						continue;
					
					DistributeError(isOnRightEdge,
					                isOnLeftEdge,
					                includesBottomRow,
					                imageData,
					                stride,
					                row,
					                column,
					                rowWidthInPixels,
					                targetPixelIndex,
					                trapezoidHeight,
					                quantError);
				}
			}

			// The return value is the mean of the top and bottom X spans times the height, using
			// integer division. For top 0..9, bottom 0..5 and height 5 it is (9+5)*5/2 = 35.
			return ((trapezoid.TopRightPixel.X - trapezoid.TopLeftPixel.X + trapezoid.BottomRightPixel.X - trapezoid.BottomLeftPixel.X) * trapezoidHeight) / 2;
		}

		/// <summary>
		/// Compares Euclidean distances in 0..1-scaled BGRA space. Both targets have alpha 255, so
		/// only blue, green and red decide the result. For 128,128,128,255 white is nearer, 127/255
		/// per channel against 128/255. Ties go to black.
		/// </summary>
		internal static byte[] GetClosestColor_WhiteOrBlack(
			byte blue,
			byte green,
			byte red,
			byte alpha)
		{
			var white = new [] { (byte)255, (byte)255, (byte)255, (byte)255 };
			var black = new [] { (byte)0, (byte)0, (byte)0, (byte)255 };

			const double normalizingFactor = 1.0 / 255;

			var distToWhite = Math.Sqrt
					(Math.Pow((blue - white[0]) * normalizingFactor, 2) +
					 Math.Pow((green - white[1]) * normalizingFactor, 2) +
					 Math.Pow((red - white[2]) * normalizingFactor, 2) +
					 Math.Pow((alpha - white[3]) * normalizingFactor, 2));

			var distToBlack = Math.Sqrt
				(Math.Pow((blue - black[0]) * normalizingFactor, 2) +
				 Math.Pow((green - black[1]) * normalizingFactor, 2) +
				 Math.Pow((red - black[2]) * normalizingFactor, 2) +
				 Math.Pow((alpha - black[3]) * normalizingFactor, 2));

			return distToWhite < distToBlack ? white : black;
		}

		/// <summary>
		/// Adds the rounded, weighted error to blue, green and red, clamped to 0..255, and leaves
		/// alpha alone. For an error of -100 at 7/16, -43.75 rounds to -44.
		/// </summary>
		internal static void ApplyDistributedError(
			byte[] imageData,
			int startingIndex,
			int[] errorMatrix,
			double factor)
		{
			imageData[startingIndex + 0] = Common.Clamp(imageData[startingIndex + 0] + (int)Math.Round(errorMatrix[0] * factor, 0));
			imageData[startingIndex + 1] = Common.Clamp(imageData[startingIndex + 1] + (int)Math.Round(errorMatrix[1] * factor, 0));
			imageData[startingIndex + 2] = Common.Clamp(imageData[startingIndex + 2] + (int)Math.Round(errorMatrix[2] * factor, 0));
		}

		/// <summary>
		/// Uses the Floyd–Steinberg weights: 7/16 to the right, 1/16 below-right, 5/16 below and
		/// 3/16 below-left. The right-hand shares are dropped only at the last column of a region
		/// on the right border. The lower shares are dropped only on the last row of a region on
		/// the bottom border. The lower-left share is dropped only at column 0 of a region on the
		/// left border. Other targets may lie outside the region.
		/// </summary>
		internal static void DistributeError(
			bool isOnRightEdge,
			bool isOnLeftEdge,
			bool includesBottomRow,
			byte[] imageData,
			int stride,
			int row,
			int column,
			int rowWidthInPixels,
			int targetPixelIndex,
			int blockHeight,
			int[] errorMatrix)
		{
			if (!isOnRightEdge || isOnRightEdge && column < rowWidthInPixels - 1)
			{
				ApplyDistributedError(imageData, targetPixelIndex + Common.BytesPerPixel, errorMatrix, (double)7/16);

				if (!includesBottomRow || includesBottomRow && row < blockHeight - 1)
				{
					ApplyDistributedError(imageData, stride + targetPixelIndex + Common.BytesPerPixel, errorMatrix, (double)1/16);
				}
			}

			if (!includesBottomRow || includesBottomRow && row < blockHeight - 1)
			{
				ApplyDistributedError(imageData, stride + targetPixelIndex, errorMatrix, (double)5/16);

				if (!isOnLeftEdge || isOnLeftEdge && column > 0)
				{
					ApplyDistributedError(imageData, stride + targetPixelIndex - Common.BytesPerPixel, errorMatrix, (double)3/16);
				}
			}
		}
	}
}
