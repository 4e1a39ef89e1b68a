/*
 * Swaps the two colours of a two-colour BGRA image in place. Pixels that exactly match the old
 * foreground take the new foreground, and pixels that match the old background take the new
 * background. A null new colour leaves the matching pixels unchanged. Any pixel matching neither
 * old colour makes Execute throw, so the input must contain only those two colours.
 */
using System;
using System.Collections.Generic;
using ImageProcessing.Interfaces;

namespace ImageProcessing.Implementations
{
	internal class RecolorImplementation : IProcessImplementation
	{
		/// <summary>
		/// Each colour is a four-byte array in the buffer's blue, green, red, alpha order.
		/// </summary>
		private readonly byte[] _newForeColor;
		private readonly byte[] _newBackColor;
		private readonly byte[] _oldForeColor;
		private readonly byte[] _oldBackColor;

		internal RecolorImplementation(byte[] newForeColor, byte[] newBackColor, byte[] oldForeColor, byte[] oldBackColor)
		{
			_newForeColor = newForeColor;
			_newBackColor = newBackColor;

			_oldForeColor = oldForeColor;
			_oldBackColor = oldBackColor;
		}

		public int Execute(IList<byte> imageData)
		{
			var isNewForeground = _newForeColor != null;
			var isNewBackground = _newBackColor != null;

			for (int i = 0; i < imageData.Count; i += Common.BytesPerPixel)
			{
				var blue = imageData[i+0];
				var green = imageData[i+1];
				var red = imageData[i+2];
				var alpha = imageData[i+3];

				// Foreground is tested first, so if the old foreground and background are equal,
				// every matching pixel takes the foreground branch.
				if (IsColorMatch(blue, green, red, alpha, _oldForeColor))
				{
					if (!isNewForeground)
						continue;

					imageData[i + 0] = _newForeColor[0];
					imageData[i + 1] = _newForeColor[1];
					imageData[i + 2] = _newForeColor[2];
					imageData[i + 3] = _newForeColor[3];
				}
				else if (IsColorMatch(blue, green, red, alpha, _oldBackColor))
				{
					if (!isNewBackground)
						continue;

					imageData[i + 0] = _newBackColor[0];
					imageData[i + 1] = _newBackColor[1];
					imageData[i + 2] = _newBackColor[2];
					imageData[i + 3] = _newBackColor[3];
				}
				else
					throw new InvalidOperationException(
						"A color was found in the image that did not match the old foreground or background colors, which means either those colors are incorrect, or the image was not monochromized as expected before being passed into this method.");
			}

			return imageData.Count;
		}

		/// <summary>
		/// All four bytes must be equal, including alpha.
		/// </summary>
		internal static bool IsColorMatch(
			byte blue,
			byte green,
			byte red,
			byte alpha,
			byte[] colorByteArray)
		{
			return blue == colorByteArray[0] && green == colorByteArray[1] && red == colorByteArray[2] && alpha == colorByteArray[3];
		}
	}
}
