/*
 * Fixed layout values for the PWG raster page header: its 1796-byte size, the sync word, byte
 * offsets of the fields PwgHeaderBuilder fills and print-quality codes.
 */
using System.Text;

namespace Syranex.Printing.Core;

internal static class PwgConstants
{
    /* HEADER */
    public const int HeaderSize = 1796;

    /* SYNCWORD */
    public static readonly byte[] SyncWordBytes = Encoding.ASCII.GetBytes("RaS2");
    /// <summary>
    /// Same text as SyncWordBytes, so the two must change together.
    /// </summary>
    public const string SyncWord = "RaS2";

    /* READ OFFSETS */
    public const int OffsetMediaClass = 0;
    /// <summary>
    /// String slots sit 64 bytes apart, and SetString writes at most 63 characters plus a
    /// terminator to fit each slot.
    /// </summary>
    public const int OffsetMediaColor = 64;
    public const int OffsetMediaType = 128;
    public const int OffsetPrintContentOptimize = 192;
    /// <summary>
    /// From here the offsets mark four-byte fields, written big-endian.
    /// </summary>
    public const int OffsetCutMedia = 268;
    public const int OffsetDuplex = 272;
    public const int OffsetHWResolutionX = 276;
    public const int OffsetHWResolutionY = 280;
    public const int OffsetNumCopies = 340;
    public const int OffsetWidth = 372;
    public const int OffsetHeight = 376;
    public const int OffsetBitsPerColor = 384;
    public const int OffsetBitsPerPixel = 388;
    public const int OffsetBytesPerLine = 392;
    public const int OffsetColorOrder = 396;
    public const int OffsetColorSpace = 400;
    public const int OffsetNumColors = 420;
    public const int OffsetTotalPageCount = 452;
    public const int OffsetCrossFeedTransform = 456;
    public const int OffsetFeedTransform = 460;
    public const int OffsetPrintQuality = 484;

    /* ENUMERATIONS */
    internal enum PrintQuality : uint
    {
        /// <summary>
        /// Cast to uint and written at OffsetPrintQuality.
        /// </summary>
        Draft = 3,
        Normal = 4,
        High = 5
    }
}
