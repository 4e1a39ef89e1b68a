using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace InkjetIpp
{
    /// <summary>
    /// Defines the common parts of x86 and x64 InkJetIpp DLL interfaces. Not all methods of the full DLL interface are needed.
    /// </summary>
    internal abstract class InkjetIppDllInterfaceCommon
    {
        #region Abstract methods

        /// <summary>
        /// Executes just the get processed image size and format, which is required before an image can be Processed.
        /// </summary>
        /// <param name="ippHandle">The IPP class instance handle.</param>
        /// <param name="interopImageIn">The unprocessed input image.</param>
        /// <param name="interopImageOut">The output image that has the assigned values but not the pixels.</param>
        /// <returns>True if the image processing DLL call is successful; otherwise False.</returns>
        public abstract bool GetProcessedImageSizeAndFormat(IntPtr ippHandle, InteropImage interopImageIn, ref InteropImage interopImageOut);

        /// <summary>
        /// Executes the image processing pipeline using the supplied full color input image and returns the halftoned image that contains one bitmap per ink channel.
        /// </summary>
        /// <param name="ippHandle">The IPP class instance handle.</param>
        /// <param name="interopImageIn">The unprocessed input image.</param>
        /// <param name="interopImageOut">The output image that has the assigned values and uninitialized pixels.</param>
        /// <returns>True if the image processing DLL call is successful; otherwise False.</returns>
        public abstract bool Process(IntPtr ippHandle, InteropImage interopImageIn, ref InteropImage interopImageOut);

        #endregion Abstract methods

        #region Methods

        /// <summary>
        /// Executes the image processing pipeline using the supplied full color input image and returns the halftoned image that contains one bitmap per ink channel.
        /// </summary>
        /// <param name="ippHandle">The IPP class instance handle.</param>
        /// <param name="imageIn">The full color input image.</param>
        /// <returns>The halftoned image bitmaps that contains one black and white bitmap per ink channel.</returns>
		public IList<BitmapSource> Process(IntPtr ippHandle, BitmapSource imageIn)
        {
            // The handle is checked before anything is pinned, so no GCHandle is allocated for a
            // call that cannot run.
            if (IntPtr.Zero == ippHandle)
            {
                throw new InvalidOperationException("The IPP instance handle is null.");
            }

            // Convert the BitmapSource input image to a structure that can be marshalled as the P/Invoke input parameter.
            InteropImage interopImageIn = ImageToInteropImage(imageIn);

            // The DLL calculates the processed image size and format in advance so the .NET side can allocate the pixels.
            InteropImage interopImageOut = this.GetProcessedImageSizeAndFormat(ippHandle, interopImageIn);

            // Allocate the input pixel buffers that are pinned to an address that doesn't change.
            // A planar image has one buffer per channel; an interleaved image has a single buffer.
            ChannelLayout channelLayout = (ChannelLayout)interopImageIn.channelLayout;
            // Rgb24 and Cmyk32 are interleaved and use one buffer. Gray8 and BlackWhite are planar
            // with a channelCount of 1, so they also use one buffer.
            int numberOfImages = (ChannelLayout.Planar == channelLayout) ? interopImageIn.channelCount : 1;

            IList<byte[]> pixelsIn = new List<byte[]>(numberOfImages);
            IList<GCHandle> pixelsInHandle = new List<GCHandle>(numberOfImages);

            for (int channelIndex = 0; channelIndex < numberOfImages; channelIndex++)
            {
                // The buffer size is stride times height. For example, a 100 x 50 Rgb24 image has
                // a stride of 300 and needs 15000 bytes.
                pixelsIn.Add(new byte[interopImageIn.rowStrideInBytes * interopImageIn.height]);
                // The whole image is copied at the given stride. CopyPixels throws if the stride
                // or buffer is too small for the format.
                imageIn.CopyPixels(pixelsIn[channelIndex], interopImageIn.rowStrideInBytes, 0);

                // The array is pinned so the garbage collector cannot move it while native code
                // holds its address. Every handle must be freed, or the array stays pinned.
                pixelsInHandle.Add(GCHandle.Alloc(pixelsIn[channelIndex], GCHandleType.Pinned));
                interopImageIn.pixels[channelIndex] = pixelsInHandle[channelIndex].AddrOfPinnedObject();
            }

            // Allocate one pinned output pixel buffer per output plane.
            channelLayout = (ChannelLayout)interopImageOut.channelLayout;
            // The size query only accepts planar output, so this is one buffer per ink channel. A
            // channelCount above MaxNumberOfChannels makes the pixels index throw.
            numberOfImages = (ChannelLayout.Planar == channelLayout) ? interopImageOut.channelCount : 1;

            IList<byte[]> pixelsOut = new List<byte[]>(numberOfImages);
            IList<GCHandle> pixelsOutHandle = new List<GCHandle>(numberOfImages);

            for (int channelIndex = 0; channelIndex < numberOfImages; channelIndex++)
            {
                // The stride and height come from the native size query, not from the input image.
                pixelsOut.Add(new byte[interopImageOut.rowStrideInBytes * interopImageOut.height]);
                pixelsOutHandle.Add(GCHandle.Alloc(pixelsOut[channelIndex], GCHandleType.Pinned));
                interopImageOut.pixels[channelIndex] = pixelsOutHandle[channelIndex].AddrOfPinnedObject();
            }

            // The IPP image processing pipeline DLL call is wrapped by either the 32-bit or 64-bit specific P/Invoke call depending on the host .NET process.
            bool success = this.Process(ippHandle, interopImageIn, ref interopImageOut);

            // The input pixel buffer is no longer needed because all ink channels have been calculated by the IPP.
            foreach (GCHandle gcHandle in pixelsInHandle)
            {
                // The input handles are freed before the success check, so a failed Process call
                // does not leave the arrays pinned.
                gcHandle.Free();
            }

            // The output buffers no longer need to be pinned once the IPP call has returned.
            foreach (GCHandle gcHandle in pixelsOutHandle)
            {
                gcHandle.Free();
            }

            // This exception is thrown only after all pinned handles have been released.
            if (false == success)
            {
                throw new InvalidOperationException("The IPP Process image call failed.");
            }

            // Return black and white BitmapSource bitmaps with one bitmap for each ink channel that contains the Process result.
            IList<BitmapSource> outputBitmaps = new List<BitmapSource>();

            foreach (byte[] pixels in pixelsOut)
            {
                // Each output plane becomes one 1-bit image, using the output resolution reported
                // by the native side.
                outputBitmaps.Add(BitmapSource.Create(
                    interopImageOut.width,
                    interopImageOut.height,
                    interopImageOut.resolutionX,
                    interopImageOut.resolutionY,
                    PixelFormats.BlackWhite,
                    null,
                    pixels,
                    interopImageOut.rowStrideInBytes));
            }

            // The list order matches the plane order the native side wrote into pixels[0] upward.
            return outputBitmaps;
        }

        /// <summary>
        /// Executes just the processed image size and format step needed to allocate memory for the output buffer.
        /// </summary>
        /// <param name="ippHandle">The IPP class instance handle.</param>
        /// <param name="interopImageIn">The unprocessed .NET input image marshalled as an InteropImage structure.</param>
        /// <returns>An InteropImage structure that contains the processed image size (width and height) and format details (but not the pixels).</returns>
		private InteropImage GetProcessedImageSizeAndFormat(IntPtr ippHandle, InteropImage interopImageIn)
        {
            if (IntPtr.Zero == ippHandle)
            {
                throw new InvalidOperationException("The IPP instance handle is null.");
            }

            // The array must have exactly MaxNumberOfChannels entries, because ByValArray marshals
            // a fixed four-element block.
            InteropImage interopImageOut = new InteropImage();
            interopImageOut.pixels = new IntPtr[InteropImage.MaxNumberOfChannels];

            bool getSuccessful = this.GetProcessedImageSizeAndFormat(ippHandle, interopImageIn, ref interopImageOut);

            if (false == getSuccessful)
            {
                throw new InvalidOperationException("The IPP get processed image size and format failed.");
            }

            // Only 1-bit planar output is accepted. Process turns each plane into its own
            // BlackWhite bitmap.
            if (((int)BitsPerSample.One != interopImageOut.bitsPerSample) || (((int)ChannelLayout.Planar) != interopImageOut.channelLayout))
            {
                // The input image was not valid or the processed output image is not 1 bit per sample or planar.
                throw new BadImageFormatException("The IPP processed image is not 1 bit per sample or not planar.");
            }

            return interopImageOut;
        }

        /// <summary>
        /// Converts a .NET bitmap into a structure that can be marshalled as an IPP input parameter.
        /// </summary>
        /// <param name="image">The input image for the IPP image processing pipeline.</param>
        /// <returns>The image as an InteropImage structure.</returns>
		private static InteropImage ImageToInteropImage(BitmapSource image)
        {
            InteropImage interopImage = new InteropImage();
            interopImage.width = image.PixelWidth;
            interopImage.height = image.PixelHeight;
            // The stride starts at one byte per pixel. It is multiplied by the channel count for
            // byte-per-channel formats, so a 640-wide Rgb24 image gives 1920.
            interopImage.rowStrideInBytes = image.PixelWidth;
            interopImage.resolutionUnit = (int)ResolutionUnit.Inch;
            interopImage.resolutionX = (float)image.DpiX;
            interopImage.resolutionY = (float)image.DpiY;

            interopImage.pixels = new IntPtr[InteropImage.MaxNumberOfChannels];

            if (PixelFormats.Rgb24 == image.Format)
            {
                // Masks.Count gives the channel count, which is 3 for Rgb24. That makes
                // bitsPerSample 24 / 3 = 8.
                interopImage.channelCount = image.Format.Masks.Count;
                interopImage.rowStrideInBytes *= interopImage.channelCount;
                interopImage.bitsPerSample = image.Format.BitsPerPixel / interopImage.channelCount;
                interopImage.channelFormat = (int)ChannelFormat.RGB;
                interopImage.channelLayout = (int)ChannelLayout.Interleaved;
            }
            else if (PixelFormats.Gray8 == image.Format)
            {
                interopImage.channelCount = image.Format.Masks.Count;
                interopImage.rowStrideInBytes *= interopImage.channelCount;
                interopImage.bitsPerSample = image.Format.BitsPerPixel / interopImage.channelCount;
                interopImage.channelFormat = (int)ChannelFormat.Gray;
                interopImage.channelLayout = (int)ChannelLayout.Planar;
            }
            else if (PixelFormats.Cmyk32 == image.Format)
            {
                // For Cmyk32 there are 4 masks, so bitsPerSample is 32 / 4 = 8 and the stride is
                // four bytes per pixel.
                interopImage.channelCount = image.Format.Masks.Count;
                interopImage.bitsPerSample = image.Format.BitsPerPixel / interopImage.channelCount;
                interopImage.channelFormat = (int)ChannelFormat.CMYK;
                interopImage.channelLayout = (int)ChannelLayout.Interleaved;
                interopImage.rowStrideInBytes *= interopImage.channelCount;
            }
            else if (PixelFormats.BlackWhite == image.Format)
            {
                // BlackWhite has one channel of 1 bit, and the stride is not multiplied.
                interopImage.channelCount = image.Format.Masks.Count;
                interopImage.bitsPerSample = image.Format.BitsPerPixel / interopImage.channelCount;
                interopImage.channelFormat = (int)ChannelFormat.Gray;
                interopImage.channelLayout = (int)ChannelLayout.Planar;
            }
            else
            {
                // Other formats, for example Bgr32 or Pbgra32, are rejected rather than converted.
                // Callers must convert such images to a listed format first.
                throw new BadImageFormatException(string.Format("The image format {0} is not supported.", image.Format));
            }

            return interopImage;
        }

        #endregion Methods
    }
}
