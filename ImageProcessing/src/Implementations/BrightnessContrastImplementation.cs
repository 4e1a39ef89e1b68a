/*
 * Adjusts brightness and then contrast of each BGRA pixel in place using lookup tables built once
 * in the constructor. Any pixel that is not fully opaque is replaced by opaque white instead. The
 * method returns the byte count.
 */
using System.Collections.Generic;
using ImageProcessing.Interfaces;

namespace ImageProcessing.Implementations
{
	internal class BrightnessContrastImplementation : IProcessImplementation
	{
		internal ImageProcessParameters ProcessParameters { get; private set; }

		private readonly byte[] _contrastTable;
		private readonly byte[] _brightnessTable;

		internal BrightnessContrastImplementation(ImageProcessParameters processParams)
		{
			ProcessParameters = processParams;

			_contrastTable		= Common.GetContrastLookupTable(ProcessParameters.ContrastThreshold);
			_brightnessTable	= Common.GetBrightnessLookupTable(ProcessParameters.BrightnessThreshold);
		}

		public int Execute(IList<byte> imageData)
		{
			for (int i = 0; i < imageData.Count; i += Common.BytesPerPixel)
			{
				var blue = imageData[i+0];
				var green = imageData[i+1];
				var red = imageData[i+2];
				var alpha = imageData[i+3];

				// Even a pixel with alpha 254 becomes white, and its colour is discarded.
				if (alpha < 255)
				{
					imageData[i + 0] = 255;
					imageData[i + 1] = 255;
					imageData[i + 2] = 255;
					imageData[i + 3] = 255;
				}
				else
				{
					blue = _brightnessTable[blue];
					green = _brightnessTable[green];
					red = _brightnessTable[red];

					imageData[i + 0] = _contrastTable[blue];
					imageData[i + 1] = _contrastTable[green];
					imageData[i + 2] = _contrastTable[red];
				}
			}

			return imageData.Count;
		}
	}
}
