/*
 * Public entry point for turning raw pixel bytes into a monochrome image by mode, and for
 * replacing its foreground or background colour.
 */
namespace ImageProcessing.Interfaces
{
	public interface IMonochromizationService
	{
		byte[] GetMonochromizedImage(
			MonochromizationMode mode,
			byte[] sourceImageData,
			int pixelWidth, int pixelHeight,
			ImageProcessParameters processParameters);

		byte[] UpdateForeOrBackgroundColor(
			byte[] sourceImageData,
			byte[] foreColor,
			byte[] backColor,
			int pixelWidth,
			int pixelHeight);

		/// <summary>
		/// This overload also takes the colours currently in the image that are to be replaced.
		/// </summary>
		byte[] UpdateForeOrBackgroundColor(
			byte[] sourceImageData,
			byte[] foreColor,
			byte[] backColor,
			byte[] oldForeColor,
			byte[] oldBackColor,
			int pixelWidth,
			int pixelHeight);
	}
}
