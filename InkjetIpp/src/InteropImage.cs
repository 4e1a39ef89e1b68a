using System;
using System.Runtime.InteropServices;

namespace InkjetIpp
{
    /// <summary>
    /// The .NET version of a structure that can marshalled between managed and unmanaged (DLL) code.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct InteropImage
    {
        #region Constants

        /// <summary>
        /// The maximum number of channels in an interleaved image.
        /// </summary>
        public const int MaxNumberOfChannels = 4;

        #endregion Constants

        #region Fields

        /// <summary>
        /// The number of pixels in each horizontal line.
        /// </summary>
        public int width;

        /// <summary>
        /// The number of lines in the vertical direction.
        /// </summary>
        public int height;

        /// <summary>
        /// The number of channels per pixel: 1 for grayscale/alpha, 3 for RGB, 4 for CMYK or RGBA.
        /// </summary>
        public int channelCount;

        /// <summary>
        /// The number of bytes between each row.
        /// </summary>
        public int rowStrideInBytes;

        /// <summary>
        /// The pixel channel format one of ChannelFormat.
        /// </summary>
        public int channelFormat;

        /// <summary>
        /// The interleaved or planar channel layout one of ChannelLayout.
        /// </summary>
        public int channelLayout;

        /// <summary>
        /// The number of bits in each channel: one or more of BitsPerSample.
        /// </summary>
        public int bitsPerSample;

        /// <summary>
        /// The resolution units one of ResolutionUnits.
        /// </summary>
        public int resolutionUnit;

        /// <summary>
        /// The horizontal resolution.
        /// </summary>
        public float resolutionX;

        /// <summary>
        /// The vertical resolution.
        /// </summary>
        public float resolutionY;

        /// <summary>
        /// Pixel data, one pointer per plane. If interleaved only [0] is used.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = InteropImage.MaxNumberOfChannels)]
        public IntPtr[] pixels;

        #endregion Fields
    }
}
