namespace InkjetIpp
{
    /// <summary>
    /// The number of bits in each channel: one or more of BitsPerSample.
    /// </summary>
    internal enum BitsPerSample
    {
        /// <summary>
        /// The default value of not set.
        /// </summary>
        NotSet = 0,

        /// <summary>
        /// One bit per channel e.g. the black and white image.
        /// </summary>
        One = 1,

        /// <summary>
        /// Eight bits per channel e.g. typical RGB image.
        /// </summary>
        Eight = 8,
    }

    /// <summary>
    /// The pixel channel format: one or more of ChannelFormat.
    /// </summary>
    internal enum ChannelFormat
    {
        /// <summary>
        /// The default value of not set.
        /// </summary>
        NotSet = 0,

        /// <summary>
        /// One channel grayscale.
        /// </summary>
        Gray = 1,

        /// <summary>
        ///  Three channel Red-Green-Blue.
        /// </summary>
        RGB = 2,

        /// <summary>
        ///  Three channel Blue-Green-Red.
        /// </summary>
        BGR = 3,
     
        /// <summary>
        /// Four channel Red-Green-Blue-Alpha.
        /// </summary>
        RGBA = 4,
     
        /// <summary>
        /// Four channel Blue-Green-Red-Alpha.
        /// </summary>
        BGRA = 5,
     
        /// <summary>
        /// Three channel Cyan-Magenta-Yellow.
        /// </summary>
        CMY = 6,
     
        /// <summary>
        /// Four channel Cyan-Magenta-Yellow-Black.
        /// </summary>
        CMYK = 7,
    }

    /// <summary>
    /// The interleaved or planar channel layout: one of ChannelLayout.
    /// </summary>
    internal enum ChannelLayout
    {
        /// <summary>
        /// The default value of not set.
        /// </summary>
        NotSet = 0,

        /// <summary>
        /// Each pixel channel is adjacent to each other e.g. RGB-RGB-RGB-RGB etc.
        /// </summary>
        Interleaved = 1,

        /// <summary>
        /// Each channel has its own plane e.g. Red-Red-Red-Red... Green-Green-Green-Green... Blue-Blue-Blue-Blue etc.
        /// </summary>
        Planar = 2,
    }

    /// <summary>
    /// The resolution units: one of ResolutionUnit.
    /// </summary>
    internal enum ResolutionUnit
    {
        /// <summary>
        /// The default value of not set.
        /// </summary>
        NotSet = 1,

        /// <summary>
        /// Pixels per inch.
        /// </summary>
        Inch = 2,

        /// <summary>
        /// Pixels per centimeter.
        /// </summary>
        Centimeter = 3,
    }
}
