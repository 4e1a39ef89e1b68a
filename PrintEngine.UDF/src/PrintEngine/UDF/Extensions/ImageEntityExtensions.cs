/*
 * Extracts the colors an image uses, and reads or writes per-image settings stored as named
 * properties. The single-image GetColors skips JPEG paths and otherwise asks the entity's bitmap
 * for its colors. The collection overload calls it once per distinct file path and merges the
 * results. The other methods read and write the monochromization mode, threshold, brightness and
 * contrast values under fixed property keys.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Media;
using PrintEngine.Common.Framework.Extensions;
using MColor = System.Windows.Media.Color;

namespace PrintEngine.UDF.Extensions
{
	/// <summary>
	/// Provides extensions to <see cref="ImageEntity"/>.
	/// </summary>
	public static class ImageEntityExtensions
	{
		/// <summary>
		/// Returns a collection of colors used in the image.
		/// </summary>
		/// <param name="source">Bitmap image to get the colors from.</param>
		public static IEnumerable<MColor> GetColors(this ImageEntity source)
		{
			if (source == null) return new MColor[] { };

			if (!string.IsNullOrEmpty(source.FilePath))
			{
				var fileExtension = source.FilePath.ToLower();

				// The test matches the extension text anywhere in the lowercased path, so JPEG
				// images contribute no colors.
				if (fileExtension.Contains(".jpg") || fileExtension.Contains(".jpeg"))
					return new MColor[] { };
			}

			var bitmapImage = source.GetBitmapImage();

			return bitmapImage.GetColors();
		}

		/// <summary>
		/// Returns a collection of colors used in the image(s).
		/// </summary>
		/// <param name="source">Bitmap images to get the colors from.</param>
		public static IEnumerable<MColor> GetColors(this IEnumerable<ImageEntity> source)
		{
			if (source == null) return new MColor[] { };

			var colors = new List<MColor>();

			var imageFiles = new HashSet<string>();

			foreach (var image in source)
			{
				// Images without a path are always processed, but an image whose path was already
				// seen is skipped, so a file shared by several entities is read only once.
				if (string.IsNullOrEmpty(image.FilePath) || !imageFiles.Contains(image.FilePath))
				{
					colors.AddRange(image.GetColors());

					imageFiles.Add(image.FilePath);
				}
			}

			// Different files can share colors, so duplicates are removed here.
			return colors.Distinct();
		}
		
		public static string GetSelectedAlgoForImage(this ImageEntity source)
		{
			if (source == null) return "";

			return source.GetStringProperty("SelectedMonochromizationMode");
		}

		/// <summary>
		/// The enum is stored by its name, which the getter returns as a string.
		/// </summary>
		public static void SetSelectedAlgoForImage(this ImageEntity source, System.Enum e)
		{
			source.SetProperty("SelectedMonochromizationMode", e.ToString());
		}

		public static double GetBinaryThresholdFactor(this ImageEntity source)
		{
			return source.GetDoubleProperty("BinaryThresholdFactor");
		}

		public static void SetBinaryThresholdFactor(this ImageEntity source, double BinaryThreshold)
		{
			source.SetProperty("BinaryThresholdFactor", BinaryThreshold);
		}

		public static double GetBrightnessFactor(this ImageEntity source)
		{
			return source.GetDoubleProperty("BrightnessFactor");
		}

		public static void SetBrightnessFactor(this ImageEntity source, double BrightnessFactor)
		{
			source.SetProperty("BrightnessFactor", BrightnessFactor);
		}

		public static double GetContrastFactor(this ImageEntity source)
		{
			return source.GetDoubleProperty("ContrastFactor");
		}

		public static void SetContrastFactor(this ImageEntity source, double ContrastFactor)
		{
			source.SetProperty("ContrastFactor", ContrastFactor);
		}
	}
}
