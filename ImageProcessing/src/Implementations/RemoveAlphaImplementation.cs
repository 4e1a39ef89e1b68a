/*
 * Makes every pixel opaque by compositing it over a fixed background colour. Execute applies this
 * in place to a whole BGRA list. The static RemoveAlpha also serves BinaryThresholdImplementation
 * on single pixels.
 */
using System.Collections.Generic;

namespace ImageProcessing.Implementations
{
	internal class RemoveAlphaImplementation
	{
		private readonly byte[] _backgroundColor;

		internal RemoveAlphaImplementation(byte[] backgroundColor)
		{
			_backgroundColor = backgroundColor;
		}

		public int Execute(IList<byte> imageData)
		{
			for (var i = 0; i < imageData.Count; i += Common.BytesPerPixel)
			{
				var blue = imageData[i + 0];
				var green = imageData[i + 1];
				var red = imageData[i + 2];
				var alpha = imageData[i + 3];

				var updatedValues = RemoveAlpha(blue, green, red, alpha, _backgroundColor);

				imageData[i + 0] = updatedValues[0];
				imageData[i + 1] = updatedValues[1];
				imageData[i + 2] = updatedValues[2];
				imageData[i + 3] = updatedValues[3];
			}

			return imageData.Count;
		}

		internal static byte[] RemoveAlpha(
			byte blue,
			byte green,
			byte red,
			byte alpha,
			byte[] background)
		{
			// An opaque pixel comes back as a new array with its values unchanged.
			if (alpha == 255)
				return new [] { blue, green, red, alpha };

			// A fully transparent pixel returns the background array itself, including whatever
			// alpha it holds.
			if (alpha == 0)
				return background;

			// Linear blend weighted by alpha. For alpha 128, blue 0 and background blue 255, the
			// result is 255 * 127/255 = 127 after Clamp truncates.
			var multiplier = (double)alpha / 255;
			var inverseMultiplier = 1.0 - multiplier;

			var finalBlue = Common.Clamp(blue * multiplier + background[0] * inverseMultiplier);
			var finalGreen = Common.Clamp(green * multiplier + background[1] * inverseMultiplier);
			var finalRed = Common.Clamp(red * multiplier + background[2] * inverseMultiplier);

			return new [] { finalBlue, finalGreen, finalRed, (byte)255 };
		}
	}
}
