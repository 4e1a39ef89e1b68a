namespace ImageProcessing.Implementations
{
	/// <summary>
	/// Shared helpers for 4-byte BGRA pixels.
	/// </summary>
	internal class Common
	{
		internal static readonly int BytesPerPixel = 4;

		/// <summary>
		/// Scales each value by the factor and clamps it to 0..255. A factor of 1 gives the
		/// identity, and 2 maps 100 to 200 and 200 to 255.
		/// </summary>
		internal static byte[] GetBrightnessLookupTable(double brightnessThreshold)
		{
			var brightnessTable = new byte[256];

			double lookupValue = 0;

			for (int i = 0; i < 256; i++)
			{
				lookupValue = i;
				lookupValue *= brightnessThreshold;

				if (lookupValue < 0) lookupValue = 0;
				if (lookupValue > 255) lookupValue = 255;

				brightnessTable[i] = (byte)lookupValue;
			}

			return brightnessTable;
		}

		/// <summary>
		/// Stretches values about mid grey by the factor. A factor of 1 is the identity, and 2 maps
		/// 64 to about 0.6 (stored as 0).
		/// </summary>
		internal static byte[] GetContrastLookupTable(double contrastThreshold)
		{
			var contrastTable = new byte[256];

			double lookupValue = 0;

			for (int i = 0; i < 256; i++)
			{
				lookupValue = i;
				lookupValue /= 255; // normalize value -> [ 0.0, ..., 1.0 ]
				lookupValue -= 0.5; // shift value either positively or negatively
				lookupValue *= contrastThreshold; // expand or contract value around 0

				lookupValue += 0.5; // cancel shifting to bring value back into normalized form
				lookupValue *= 255; // expand value back out to standard byte value form: [ 0, ... , 255 ]

				if (lookupValue < 0) lookupValue = 0;
				if (lookupValue > 255) lookupValue = 255;

				contrastTable[i] = (byte)lookupValue;
			}

			return contrastTable;
		}

		internal static byte Clamp(double input)
		{
			if (input < 0)
				return 0;

			if (input > 255)
				return 255;

			// The cast truncates rather than rounds, so 12.9 becomes 12.
			return (byte)input;
		}
	}
}
