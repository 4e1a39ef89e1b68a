/*
 * Converts every BGRA pixel in place to black or white, keeping alpha. Each pixel is first
 * flattened onto opaque white, then adjusted by the brightness and contrast tables. Its BT.709
 * luminance is then compared with BlackWhiteThreshold: values below the threshold become black and
 * the rest become white. The method returns the list's byte count.
 */
using System.Collections.Generic;
using ImageProcessing.Interfaces;

namespace ImageProcessing.Implementations
{
	internal class BinaryThresholdImplementation : IProcessImplementation
	{
		internal ImageProcessParameters ProcessParameters { get; private set; }

		private readonly byte[] _contrastTable;
		private readonly byte[] _brightnessTable;

		internal BinaryThresholdImplementation(ImageProcessParameters processParams)
		{
			ProcessParameters = processParams;

			_contrastTable		= Common.GetContrastLookupTable(ProcessParameters.ContrastThreshold);
			_brightnessTable	= Common.GetBrightnessLookupTable(ProcessParameters.BrightnessThreshold);
		}

		public int Execute(IList<byte> imageData)
		{
			// Transparent and partly transparent pixels are blended onto this opaque white before
			// thresholding.
			var background = new [] { (byte)255, (byte)255, (byte)255, (byte)255 };

			for (int i = 0; i < imageData.Count; i += Common.BytesPerPixel)
			{
				var blue = imageData[i+0];
				var green = imageData[i+1];
				var red = imageData[i+2];
				var alpha = imageData[i+3];

				var bgRemovedValues = RemoveAlphaImplementation.RemoveAlpha(blue, green, red, alpha, background);

				blue = bgRemovedValues[0];
				green = bgRemovedValues[1];
				red = bgRemovedValues[2];
				alpha = bgRemovedValues[3];

				blue = _brightnessTable[blue];
				green = _brightnessTable[green];
				red = _brightnessTable[red];

				blue = _contrastTable[blue];
				green = _contrastTable[green];
				red = _contrastTable[red];

				var luminance = Get8BitBT709Luminance(blue, green, red);

				if (luminance < ProcessParameters.BlackWhiteThreshold)
				{
					imageData[i + 0] = imageData[i + 1] = imageData[i + 2] = 0;
					// After RemoveAlpha with an opaque background, alpha here is always 255.
					imageData[i + 3] = alpha;
				}
				else
				{
					imageData[i + 0] = imageData[i + 1] = imageData[i + 2] = 255;
					imageData[i + 3] = alpha;
				}
			}

			return imageData.Count;
		}

		/// <summary>
		/// The weights sum to 1, so dividing by 255 gives a value from 0 to 1. Pure green at 255
		/// gives 0.7152.
		/// </summary>
		internal double Get8BitBT709Luminance(byte blue, byte green, byte red)
		{
			return (blue * 0.0722 + green * 0.7152 + red * 0.2126) / 255.0;
		}
	}
}
