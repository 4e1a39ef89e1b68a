using LZ4ps;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace PrintEngine.Printing.Direct
{
	public class PagePreviewImage
	{
		public readonly ImageFormat Format;
		public readonly string Compression;
		public readonly string Data;
		private double _maxWidth = 768.0;
		private double _maxHeight = 300.0;

		/// <summary>
		/// Create a base64 string of the input Bitmap
		/// </summary>
		/// <param name="imageIn">Bitmap to convert to base64</param>
		/// <param name="format">ImageFormat of the bitmap in</param>
		/// <param name="compression">Type of compression to use. Currently supports LZ4 and none.</param>
		public PagePreviewImage(Bitmap imageIn, ImageFormat format, string compression, bool isLandscape)
		{
			this.Format = format;
			this.Compression = compression;

			this.Data = this.CreateThumbnail(imageIn, isLandscape);
		}

		private string CreateThumbnail(Bitmap imageIn, bool isLandscape)
		{
			byte[] imgData;
			Size newSize = this.CalculateNewSize(imageIn, isLandscape);
			Bitmap img = new Bitmap(newSize.Width, newSize.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

			using (var g = Graphics.FromImage(img))
			{
				// Set up settings
				g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
				g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.Default;
				g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
				g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Default;
				g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
				g.DrawImage(imageIn, 0, 0, newSize.Width, newSize.Height);

				// Convert bitmap to byte arr
				using (MemoryStream xMemoryStream = new MemoryStream())
				{
					img.Save(xMemoryStream, this.Format);
					imgData = xMemoryStream.ToArray();
				}
			}

			// Create a base64 str of this bitmap
			if (this.Compression.ToUpper() == "LZ4")
			{
				return Convert.ToBase64String(LZ4Codec.Encode32(imgData, 0, imgData.Length));
			}
			else if (this.Compression == string.Empty)
			{
				return Convert.ToBase64String(imgData);
			}
			else
			{
				throw new System.NotSupportedException("PagePreviewImage only supports LZ4 compression or no compression at all.");
			}			
		}

		private Size CalculateNewSize(Bitmap imageIn, bool isLandscape)
		{
			Size newSize = new Size();
			// With unequal DPI, one axis of the bounding box is stretched by this ratio before
			// fitting and shrunk back afterwards. For example, 300x150 DPI gives a ratio of 2, and
			// a portrait box of 768x600 becomes 768x300 again after the final shrink.
			double resRatio = imageIn.HorizontalResolution / imageIn.VerticalResolution;
			if (isLandscape)
			{
				// This scales a field, so calling the method twice on one instance would compound
				// the ratio. The constructor calls it only once.
				this._maxWidth *= resRatio;
			}
			else
			{
				this._maxHeight *= resRatio;
			}
			// maxWidth and maxHeight
			// see if our image needs to be downsized
			if (imageIn.Width > this._maxWidth || imageIn.Height > this._maxHeight)
			{
				// find the ratio to reduce it by
				var ratioWidth = this._maxWidth / imageIn.Width;
				var ratioHeight = this._maxHeight / imageIn.Height;
				// The smaller ratio is used so that both dimensions fit and the aspect ratio is
				// kept. For example, 1536x300 into 768x300 gives 0.5, which yields 768x150.
				var ratio = Math.Min(ratioWidth, ratioHeight);

				// apply it to our new size code
				newSize.Width = (int)(imageIn.Width * ratio);
				newSize.Height = (int)(imageIn.Height * ratio);
			}
			else
			{
				// otherwise leave it as it is
				newSize.Width = imageIn.Width;
				newSize.Height = imageIn.Height;
			}
			// This undoes the stretch applied above on the same axis, so the output pixels show
			// the page at its true proportions.
			if (isLandscape)
			{
				newSize.Width = (int)(newSize.Width / resRatio);
			}
			else
			{
				newSize.Height = (int)(newSize.Height / resRatio);
			}
			return new Size(newSize.Width, newSize.Height);
		}
	}
}
